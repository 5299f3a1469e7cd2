using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using HMIEngine.Expression.Contract;

namespace HMIEngine.Expression
{
	/// <summary>
	/// The root node of an expression: takes the "..." literals out of the text, parses the rest
	/// into the node tree, and computes the tree only when it parsed.
	/// </summary>
	public class ExpressionRoot : ExpressionNode
	{
		/// <summary>
		/// The folder holding Expression.xml. Set it before the first expression is parsed.
		/// </summary>
		public static string RootDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");

		private uint parseCode = (uint)Error.EXP_NO_OPERAND;

		public ExpressionRoot(string exp) : base(exp)
		{
		}

		/// <summary>
		/// Puts each "..." literal, its \ escapes resolved, into the string table under the key
		/// "__#0", "__#1", ... and parses the text. Returns Error.NO_ERROR (0xFFFF), or the error
		/// code with the position in its low 16 bits.
		/// </summary>
		public uint Parse()
		{
			Dictionary<string, StringTbl> dict = new Dictionary<string, StringTbl>();
			StringBuilder text = new StringBuilder();

			for (int i = 0; i < expression.Length; i++)
			{
				if (expression[i] != DoubleQuote)
				{
					text.Append(expression[i]);
					continue;
				}

				int start = i;
				StringBuilder literal = new StringBuilder();

				for (i++; i < expression.Length && expression[i] != DoubleQuote; i++)
				{
					if (expression[i] == Escape && i + 1 < expression.Length)
					{
						i++;
						literal.Append(expression[i] switch { 'n' => '\n', 't' => '\t', 'r' => '\r', char c => c });
					}
					else
					{
						literal.Append(expression[i]);
					}
				}

				if (i >= expression.Length)
				{
					return parseCode = (uint)Error.EXP_SYNTAX_SYMBOL | (ushort)start;
				}

				string key = PrefixStr + dict.Count;

				dict.Add(key, new StringTbl { position = (ushort)start, valStr = literal.ToString() });
				text.Append(key);
			}

			expression = RemoveBracket(text.ToString());
			return parseCode = Parse(dict);
		}

		/// <summary>
		/// Computes the value; symbolQueryFunc gives a variable's value (double, bool or string) or
		/// null when unknown. A tree that did not parse gives a null result and its parse code.
		/// </summary>
		public uint Calculate(out object result, Func<string, object> symbolQueryFunc)
		{
			result = null;
			return parseCode != (uint)Error.NO_ERROR ? parseCode : Calculate(symbolQueryFunc, out result);
		}
	}
}
