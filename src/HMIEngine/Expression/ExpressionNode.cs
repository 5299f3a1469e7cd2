/*
 * Parses infix expression text into a tree of ExpressionNode objects, infers and checks its types,
 * computes its value, and converts it to text, postfix arrays and XML. A static constructor first
 * loads function and constant definitions from Expression.xml under ExpressionRoot.RootDirectory
 * into funcDict and constDict, which Parse, Evaluate and Validate read; Calculate instead
 * dispatches calls through the separate funcTbl name table. Parse splits each text at the
 * lowest-priority operator outside parentheses, found by GetOperatorPos with TryMatch, and
 * recurses into the pieces. Validate then walks the finished tree with a caller's variable type
 * lookup and Evaluate, and Calculate walks it with a caller's value lookup. TraverseRPNNode
 * flattens a tree into cloned nodes in postfix order, which ToXml writes and FromXml reads back
 * through ConstructFromRPNArray.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Linq;
using System.Xml.Serialization;
using HMI.Utils;
using HMIEngine.Expression.Contract;

namespace HMIEngine.Expression
{
	/// <summary>
	/// The expression node.
	/// </summary>
	public class ExpressionNode : IFormattable, ICloneable
	{
		#region Enumerations

		/// <summary>
		/// Member order carries meaning: STRING through FALSE form the constant range and TRUE
		/// through FALSE the boolean range, both tested with numeric comparisons in Evaluate. NAMED
		/// follows FALSE, so it also lies above CONSTANT_START and must be tested before that range
		/// check. UNKNOWN is the value a node keeps until Parse or LoadFromXml classifies it.
		/// </summary>
		protected enum NodeType : ushort
		{
			VARIABLE,
			OPERATOR,
			FUNCTION,
			STRING,
			CONSTANT_START = STRING,
			WORD_START = STRING,
			INT,
			FLOAT,
			HEX,
			WORD_END = HEX,
			TRUE,
			BOOLEAN_START = TRUE,
			FALSE,
			BOOLEAN_END = FALSE,
			CONSTANT_END = FALSE,
			NAMED,
			UNKNOWN = 10000
		}

		/// <summary>
		/// Values double as keys into the operators table; FUNCTION has no entry there, so each
		/// lookup path checks for FUNCTION first. NEGATIVE and POSITIVE are never produced by
		/// TryMatch itself; GetOperatorPos turns PLUS or MINUS into them when the sign sits at the
		/// start or right after another operator.
		/// </summary>
		protected enum Ops : ushort
		{
			ASSIGN,
			PLUS,
			MINUS,
			MULTIPLY,
			DIVIDE,
			MOD,
			BRLEFT,
			BRRIGHT,
			OR,
			AND,
			EQUAL,
			NOTEQUAL,
			LOR,
			LAND,
			LXOR,
			GT,
			LT,
			GE,
			LE,
			LEFT,
			RIGHT,
			NOT,
			INVERT,
			NEGATIVE,
			POSITIVE,
			IF,
			ELSE,
			FUNCTION,
			MAX = FUNCTION,
			UNKNOWN = 10000
		}

		/// <summary>
		/// VALIDATE is shifted into bit 31 of the error codes Validate returns; PARSE is zero, so
		/// parse-stage codes leave that bit clear and a caller can tell the two stages apart.
		/// </summary>
		protected enum ProcessStage : int
		{
			PARSE,
			VALIDATE
		}

		/// <summary>
		/// Arity stored in OpInfo.OpCount. IF is marked UNARY, yet Parse gives it a left operand
		/// (the condition) and a right one (the ELSE node), so arity alone does not decide the
		/// child count.
		/// </summary>
		private enum OpCount : ushort
		{
			UNARY = 1,
			BINARY = 2
		}

		/// <summary>
		/// Identifiers dispatched by the function switch in Calculate; names reach them only
		/// through funcTbl, while parsing and validation use funcDict loaded from the definitions
		/// file.
		/// </summary>
		private enum FuncID : int
		{
			ABS,
			ACOS,
			ASIN,
			ATAN,
			ATAN2,
			CEIL,
			COS,
			COSH,
			EXP,
			FLOOR,
			IEEEREM,
			LOG,
			LOG10,
			MAX,
			MIN,
			POW,
			RAND,
			RINT,
			ROUND,
			SIGN,
			SIN,
			SINH,
			SQRT,
			TAN,
			TANH,
			LOOKUP,
			EXPAND,
			TTS_INIT,
			TTS_SPEAK,
			TTS_SET_RATE,
			TTS_SET_PITCH,
			SOUND_PLAY,
			SOUND_STOP,
			SENSOR_INIT,
			SENSOR_GET,
			SENSOR_MAX,
			VIBRATE
		}

		/// <summary>
		/// Chooses which children GetLRValue computes: child 0, child 1, or both. RightOnly lets
		/// the conditional operator compute only the false branch of an ELSE node.
		/// </summary>
		private enum LRFlag : int
		{
			LeftOnly,
			RightOnly,
			Both
		}

		#endregion

		#region Structs

		// To store operator informations
		protected struct OpInfo
		{
			/// <summary>
			/// Binding strength, higher binds tighter. GetOperatorPos splits an expression at the
			/// lowest priority found outside parentheses, so ASSIGN at 1 ends up near the root and
			/// the unary operators at 13 end up near the leaves.
			/// </summary>
			internal ushort Priority;
			internal string OpText;
			internal ushort OpCount;			// 1 unary, 2 binary
			/// <summary>
			/// Bit mask of VariableTypes. Evaluate only compares it with Bool, to report Bool for
			/// comparison and logical operators without looking at operands.
			/// </summary>
			internal uint Result;				// Variable type valid for result
			/// <summary>
			/// Bit mask of VariableTypes; Validate ANDs it with each operand's inferred type and
			/// reports a type mismatch when the result is zero.
			/// </summary>
			internal uint Require;				// Variable type valid for operands
		}

		// To store function informations
		protected struct FunctionDef
		{
			/// <summary>
			/// Shared by every overload: LoadOverload rejects a method whose overloads disagree on
			/// it, and Parse and Validate compare a call's argument count against this single
			/// number.
			/// </summary>
			internal int paramCount;
			internal int overloadCount;
			internal string name;
			/// <summary>
			/// Evaluate reports the return type of element 0 only, so the first overload listed in
			/// the definitions file decides a call's type.
			/// </summary>
			internal OverloadDef[] overloadDefs;
		}

		// To store overload function informations
		protected struct OverloadDef
		{
			internal VariableTypes rtn;
			internal ParameterDef[] paramDefs;
		}

		protected struct ParameterDef
		{
			internal string name;
			internal VariableTypes type;
		}

		protected struct ConstantDef
		{
			/// <summary>
			/// Value type Evaluate reports for a NAMED node with this name.
			/// </summary>
			internal string name;
			internal VariableTypes type;
		}

		/// <summary>
		/// Maps operator text back to an Ops value when nodes are rebuilt from XML. '-' and '+'
		/// each appear twice, binary and sign form, so LoadFromXml also matches on arity.
		/// </summary>
		protected struct OpClass
		{
			internal ushort Index;
			internal string OpText;
		}

		/// <summary>
		/// Value type of the dictionary given to Parse: when a leaf's trimmed text is a key, the
		/// node becomes a STRING holding valStr.
		/// </summary>
		protected struct StringTbl
		{
			internal ushort position;
			internal string valStr;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the node type.
		/// </summary>
		/// <value>
		/// The node type.
		/// </value>
		protected NodeType type = NodeType.UNKNOWN;

		/// <summary>
		/// Gets or sets the expression.
		/// </summary>
		/// <value>
		/// The expression.
		/// </value>
		protected string expression = string.Empty;

		/// <summary>
		/// Gets or sets the op value.
		/// </summary>
		/// <value>
		/// The op value.
		/// </value>
		protected ushort opValue = (ushort)Ops.UNKNOWN;

		/// <summary>
		/// The children nodes.
		/// </summary>
		protected ExpressionNode[] childrenNode;

		/// <summary>
		/// The start position in the original expression text.
		/// </summary>
		protected int startPos;

		#endregion

		#region Values

		/// <summary>
		/// Per-operator rules keyed by Ops value. Priorities from loosest to tightest: assignment
		/// 1, conditional 2, || 3, &amp;&amp; 4, | 5, ^ 6, &amp; 7, equality 8, ordering 9, shifts
		/// 10, additive 11, multiplicative 12, unary 13. So "a || b &amp;&amp; c" splits at "||"
		/// and becomes a || (b &amp;&amp; c).
		/// </summary>
		private static Dictionary<ushort, OpInfo> operators = new Dictionary<ushort, OpInfo>
		{
			{ (ushort)Ops.ASSIGN, new OpInfo { Priority = 1, OpText = "=", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Assignable, Require = (uint)VariableTypes.Valid } },
			{ (ushort)Ops.PLUS, new OpInfo { Priority = 11, OpText = "+", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Assignable, Require = (uint)VariableTypes.Number } },
			{ (ushort)Ops.MINUS, new OpInfo { Priority = 11, OpText = "-", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Assignable, Require = (uint)VariableTypes.Arithmetic } },
			{ (ushort)Ops.MULTIPLY, new OpInfo { Priority = 12, OpText = "*", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Assignable, Require = (uint)VariableTypes.Arithmetic } },
			{ (ushort)Ops.DIVIDE, new OpInfo { Priority = 12, OpText = "/", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Assignable, Require = (uint)VariableTypes.Arithmetic } },
			{ (ushort)Ops.MOD, new OpInfo { Priority = 12, OpText = "%", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Assignable, Require = (uint)VariableTypes.Arithmetic } },
			{ (ushort)Ops.OR, new OpInfo { Priority = 3, OpText = "||", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Bool, Require = (uint)VariableTypes.Bool } },
			{ (ushort)Ops.AND, new OpInfo { Priority = 4, OpText = "&&", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Bool, Require = (uint)VariableTypes.Bool } },
			{ (ushort)Ops.EQUAL, new OpInfo { Priority = 8, OpText = "==", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Bool, Require = (uint)VariableTypes.Valid } },
			{ (ushort)Ops.NOTEQUAL, new OpInfo { Priority = 8, OpText = "!=", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Bool, Require = (uint)VariableTypes.Valid } },
			{ (ushort)Ops.LOR, new OpInfo { Priority = 5, OpText = "|", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Integer, Require = (uint)VariableTypes.Integer } },
			{ (ushort)Ops.LXOR, new OpInfo { Priority = 6, OpText = "^", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Integer, Require = (uint)VariableTypes.Integer } },
			{ (ushort)Ops.LAND, new OpInfo { Priority = 7, OpText = "&", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Integer, Require = (uint)VariableTypes.Integer } },
			{ (ushort)Ops.GT, new OpInfo { Priority = 9, OpText = ">", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Bool, Require = (uint)VariableTypes.Arithmetic } },
			{ (ushort)Ops.LT, new OpInfo { Priority = 9, OpText = "<", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Bool, Require = (uint)VariableTypes.Arithmetic } },
			{ (ushort)Ops.GE, new OpInfo { Priority = 9, OpText = ">=", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Bool, Require = (uint)VariableTypes.Arithmetic } },
			{ (ushort)Ops.LE, new OpInfo { Priority = 9, OpText = "<=", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Bool, Require = (uint)VariableTypes.Arithmetic } },
			{ (ushort)Ops.LEFT, new OpInfo { Priority = 10, OpText = "<<", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Integer, Require = (uint)VariableTypes.Integer } },
			{ (ushort)Ops.RIGHT, new OpInfo { Priority = 10, OpText = ">>", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Integer, Require = (uint)VariableTypes.Integer } },
			{ (ushort)Ops.NOT, new OpInfo { Priority = 13, OpText = "!", OpCount = (ushort)OpCount.UNARY, Result = (uint)VariableTypes.Bool, Require = (uint)VariableTypes.Bool } },
			{ (ushort)Ops.INVERT, new OpInfo { Priority = 13, OpText = "~", OpCount = (ushort)OpCount.UNARY, Result = (uint)VariableTypes.Integer, Require = (uint)VariableTypes.Integer } },
			{ (ushort)Ops.NEGATIVE, new OpInfo { Priority = 13, OpText = "-", OpCount = (ushort)OpCount.UNARY, Result = (uint)VariableTypes.Arithmetic, Require = (uint)VariableTypes.Arithmetic } },
			{ (ushort)Ops.POSITIVE, new OpInfo { Priority = 13, OpText = "+", OpCount = (ushort)OpCount.UNARY, Result = (uint)VariableTypes.Arithmetic, Require = (uint)VariableTypes.Arithmetic } },
			{ (ushort)Ops.IF, new OpInfo { Priority = 2, OpText = "?", OpCount = (ushort)OpCount.UNARY, Result = (uint)VariableTypes.Bool, Require = (uint)VariableTypes.Bool } },
			{ (ushort)Ops.ELSE, new OpInfo { Priority = 2, OpText = ":", OpCount = (ushort)OpCount.BINARY, Result = (uint)VariableTypes.Assignable, Require = (uint)VariableTypes.Valid } }
		};

		/// <summary>
		/// Priority given to a function call in GetOperatorPos; it exceeds every entry in
		/// operators, so any depth-0 operator wins over a call, and GetOperatorPos starts its
		/// search one above it so the first candidate always qualifies.
		/// </summary>
		private const int MAX_PRIORITY = 14;

		/// <summary>
		/// Searched in order by LoadFromXml, which takes the first entry whose text and arity both
		/// match the stored node.
		/// </summary>
		private static OpClass[] opSet = new OpClass[]
		{
			new OpClass { Index = (ushort)Ops.OR, OpText = "||" },
			new OpClass { Index = (ushort)Ops.AND, OpText = "&&" },
			new OpClass { Index = (ushort)Ops.EQUAL, OpText = "==" },
			new OpClass { Index = (ushort)Ops.NOTEQUAL, OpText = "!=" },
			new OpClass { Index = (ushort)Ops.GE, OpText = ">=" },
			new OpClass { Index = (ushort)Ops.LE, OpText = "<=" },
			new OpClass { Index = (ushort)Ops.LEFT, OpText = "<<" },
			new OpClass { Index = (ushort)Ops.RIGHT, OpText = ">>" },
			new OpClass { Index = (ushort)Ops.ASSIGN, OpText = "=" },
			new OpClass { Index = (ushort)Ops.PLUS, OpText = "+" },
			new OpClass { Index = (ushort)Ops.MINUS, OpText = "-" },
			new OpClass { Index = (ushort)Ops.MULTIPLY, OpText = "*" },
			new OpClass { Index = (ushort)Ops.DIVIDE, OpText = "/" },
			new OpClass { Index = (ushort)Ops.MOD, OpText = "%" },
			new OpClass { Index = (ushort)Ops.LOR, OpText = "|" },
			new OpClass { Index = (ushort)Ops.LXOR, OpText = "^" },
			new OpClass { Index = (ushort)Ops.LAND, OpText = "&" },
			new OpClass { Index = (ushort)Ops.LT, OpText = "<" },
			new OpClass { Index = (ushort)Ops.GT, OpText = ">" },
			new OpClass { Index = (ushort)Ops.NOT, OpText = "!" },
			new OpClass { Index = (ushort)Ops.INVERT, OpText = "~" },
			new OpClass { Index = (ushort)Ops.NEGATIVE, OpText = "-" },
			new OpClass { Index = (ushort)Ops.POSITIVE, OpText = "+" },
			new OpClass { Index = (ushort)Ops.IF, OpText = "?" },
			new OpClass { Index = (ushort)Ops.ELSE, OpText = ":" }
		};

		/// <summary>
		/// Constants
		/// </summary>
		private const string STR_VARIABLE = "Variable";
		/// <summary>
		/// These type names are read from the definitions file by GetValueTypeFromString and are
		/// written and read as the Type attribute of serialized nodes by AddToXml and LoadFromXml,
		/// so renaming one stops older files from matching.
		/// </summary>
		private const string STR_OPERATOR = "Operator";
		private const string STR_FUNCTION = "Function";
		private const string STR_STRING = "String";
		private const string STR_WSTRING = "WString";
		private const string STR_INT = "Int";
		private const string STR_FLOAT = "Float";
		private const string STR_BOOLEAN = "Boolean";
		private const string STR_CONSTANT = "Constant";
		private const string STR_VOID = "Void";
		private const string STR_LONG = "Long";
		private const string STR_DOUBLE = "Double";
		/// <summary>
		/// STR_PI, STR_E and STR_EMPTY are the only NAMED constant names Calculate gives a value
		/// to; any other name accepted from constDict reaches Calculate's error branch.
		/// </summary>
		private const string STR_PI = "Math.PI";
		private const string STR_E = "Math.E";
		private const string STR_EMPTY = "String.Empty";
		/// <summary>
		/// These characters drive the bracket depth counted in StringSegment, RemoveBracket and
		/// GetOperatorPos, and the argument splitting in Parse.
		/// </summary>
		protected const char ParentheseLeft = '(';
		protected const char ParentheseRight = ')';
		protected const char Comma = ',';
		protected const char DoubleQuote = '"';
		protected const char Escape = '\\';
		protected const string PrefixStr = "__#";
		/// <summary>
		/// Boolean words accepted in any letter case by Parse, which stores the upper-case form;
		/// YES and ON count as true, NO and OFF as false.
		/// </summary>
		protected const string YES = "YES";
		protected const string NO = "NO";
		protected const string TRUE = "TRUE";
		protected const string FALSE = "FALSE";
		protected const string ON = "ON";
		protected const string OFF = "OFF";

		/// <summary>
		/// Literal node kind to value type, used by Evaluate for constants. HEX has no entry here,
		/// so Evaluate returns Invalid for a HEX node.
		/// </summary>
		private static Dictionary<ExpressionNode.NodeType, VariableTypes> typeTbl = new Dictionary<NodeType, VariableTypes>
		{
			{ NodeType.TRUE, VariableTypes.Bool },
			{ NodeType.FALSE, VariableTypes.Bool },
			{ NodeType.INT, VariableTypes.Int32 },
			{ NodeType.FLOAT, VariableTypes.Real },
			{ NodeType.STRING, VariableTypes.String }
		};

		/// <summary>
		/// Rank for numeric widening in Evaluate: when two operand types differ, the higher rank
		/// wins, so Int32 (5) with Real (9) gives Real. Rank 0 marks Bool, the string types and
		/// Void, which cannot be combined with a different type and make the result Invalid.
		/// </summary>
		private static Dictionary<VariableTypes, ushort> v2lTbl = new Dictionary<VariableTypes, ushort>
		{
			{ VariableTypes.Bool, 0 },
			{ VariableTypes.Int8, 1 },
			{ VariableTypes.UInt8, 2 },
			{ VariableTypes.Int16, 3 },
			{ VariableTypes.UInt16, 4 },
			{ VariableTypes.Int32, 5 },
			{ VariableTypes.UInt32, 6 },
			{ VariableTypes.Int64, 7 },
			{ VariableTypes.UInt64, 8 },
			{ VariableTypes.Real, 9 },
			{ VariableTypes.LReal, 10 },
			{ VariableTypes.String, 0 },
			{ VariableTypes.WString, 0 },
			{ VariableTypes.Void, 0 }
		};

		/// <summary>
		/// Name to FuncID map used only by Calculate. Each math function is listed with and without
		/// the "Math." prefix. A name that funcDict knows but this table lacks still parses and
		/// validates, but Calculate returns EXP_INVALID_OPERATION for it.
		/// </summary>
		private static Dictionary<string, FuncID> funcTbl = new Dictionary<string, FuncID>
		{
			{ "abs", FuncID.ABS },
			{ "Math.abs", FuncID.ABS },
			{ "acos", FuncID.ACOS },
			{ "Math.acos", FuncID.ACOS },
			{ "asin", FuncID.ASIN },
			{ "Math.asin", FuncID.ASIN },
			{ "atan", FuncID.ATAN },
			{ "Math.atan", FuncID.ATAN },
			{ "atan2", FuncID.ATAN2 },
			{ "Math.atan2", FuncID.ATAN2 },
			{ "ceil", FuncID.CEIL },
			{ "Math.ceil", FuncID.CEIL },
			{ "cos", FuncID.COS },
			{ "Math.cos", FuncID.COS },
			{ "cosh", FuncID.COSH },
			{ "Math.cosh", FuncID.COSH },
			{ "exp", FuncID.EXP },
			{ "Math.exp", FuncID.EXP },
			{ "floor", FuncID.FLOOR },
			{ "Math.floor", FuncID.FLOOR },
			{ "IEEEremainder", FuncID.IEEEREM },
			{ "Math.IEEEremainder", FuncID.IEEEREM },
			{ "log", FuncID.LOG },
			{ "Math.log", FuncID.LOG },
			{ "log10", FuncID.LOG10 },
			{ "Math.log10", FuncID.LOG10 },
			{ "max", FuncID.MAX },
			{ "Math.max", FuncID.MAX },
			{ "min", FuncID.MIN },
			{ "Math.min", FuncID.MIN },
			{ "pow", FuncID.POW },
			{ "Math.pow", FuncID.POW },
			{ "random", FuncID.RAND },
			{ "Math.random", FuncID.RAND },
			{ "rint", FuncID.RINT },
			{ "Math.rint", FuncID.RINT },
			{ "round", FuncID.ROUND },
			{ "Math.round", FuncID.ROUND },
			{ "sign", FuncID.SIGN },
			{ "Math.sign", FuncID.SIGN },
			{ "sin", FuncID.SIN },
			{ "Math.sin", FuncID.SIN },
			{ "sinh", FuncID.SINH },
			{ "Math.sinh", FuncID.SINH },
			{ "sqrt", FuncID.SQRT },
			{ "Math.sqrt", FuncID.SQRT },
			{ "tan", FuncID.TAN },
			{ "Math.tan", FuncID.TAN },
			{ "tanh", FuncID.TANH },
			{ "Math.tanh", FuncID.TANH },
			{ "Table.Lookup", FuncID.LOOKUP },
			{ "DynamicText.Expand", FuncID.EXPAND },
			{ "TTS.Init", FuncID.TTS_INIT },
			{ "TTS.Speak", FuncID.TTS_SPEAK },
			{ "TTS.SetRate", FuncID.TTS_SET_RATE },
			{ "TTS.SetPitch", FuncID.TTS_SET_PITCH },
			{ "Sound.Play", FuncID.SOUND_PLAY },
			{ "Sound.Stop", FuncID.SOUND_STOP },
			{ "Sensor.Init", FuncID.SENSOR_INIT },
			{ "Sensor.Get", FuncID.SENSOR_GET },
			{ "Sensor.Max", FuncID.SENSOR_MAX },
			{ "Vibrate", FuncID.VIBRATE }
		};

		private const string FUNC_DEF_PATH = "CommonHMI.Expressions.EngineExpression";
		/// <summary>
		/// Definitions file name, combined with ExpressionRoot.RootDirectory when the type is first
		/// used.
		/// </summary>
		private const string FUNC_DEF_NAME = "Expression.xml";
		/// <summary>
		/// Function definitions keyed by full call name; a class method is stored as Class.Method.
		/// Filled once by the static constructor and read by TryMatch, Parse, Evaluate and
		/// Validate.
		/// </summary>
		private static Dictionary<string, FunctionDef> funcDict;
		/// <summary>
		/// Constant definitions keyed by Class.Name; Parse marks a matching leaf NAMED and Evaluate
		/// reads its type here.
		/// </summary>
		private static Dictionary<string, ConstantDef> constDict;

		#endregion

		#region Constructors

		/// <summary>
		/// Runs once, before the first use of the type, and builds funcDict and constDict from the
		/// definitions file. A missing or malformed file, or a duplicate name passed to
		/// Dictionary.Add, throws here, and the runtime then throws a TypeInitializationException
		/// on every later use of ExpressionNode. Methods whose overloads disagree on parameter
		/// count are skipped rather than added.
		/// </summary>
		static ExpressionNode()
		{
			XPathDocument document = new XPathDocument(Path.Combine(ExpressionRoot.RootDirectory, FUNC_DEF_NAME));
			XPathNavigator navigator = document.CreateNavigator();
			XPathNodeIterator iterator;

			// Load function definitions
			iterator = navigator.Select("/ImagineExpressions/GlobalDefines/Methods/Method");
			// Both dictionaries are created before either loop, because the class entries below
			// add to funcDict as well.
			funcDict = new Dictionary<string, FunctionDef>();
			constDict = new Dictionary<string, ConstantDef>();
			foreach (XPathNavigator node in iterator)
			{
				FunctionDef funcDef;

				// Global methods are stored under their bare Name attribute.
				if (LoadOverload(node.Select("Overloads/Overload"), out funcDef))
				{
					funcDef.name = node.GetAttribute("Name", string.Empty);
					funcDict.Add(funcDef.name, funcDef);
				}
			}

			// Extend class methods
			iterator = navigator.Select("/ImagineExpressions/ClassDefine");
			// Each ClassDefine contributes methods and constants whose names are prefixed with its
			// own Name and a dot.
			foreach (XPathNavigator clsNode in iterator)
			{
				string clsName = clsNode.GetAttribute("Name", string.Empty);
				
				foreach (XPathNavigator methodNode in clsNode.Select("Methods/Method"))
				{
					FunctionDef funcDef;

					if (LoadOverload(methodNode.Select("Overloads/Overload"), out funcDef))
					{
						// TryMatch compares the whole text before '(' with these keys, so a class
						// method is written as Class.Method(...) in expression text.
						funcDef.name = clsName + "." + methodNode.GetAttribute("Name", string.Empty);
						funcDict.Add(funcDef.name, funcDef);
					}
				}

				// Load constants
				foreach (XPathNavigator constNode in clsNode.Select("Constants/Constant"))
				{
					ConstantDef constDef;

					constDef = new ConstantDef();
					constDef.name = clsName + "." + constNode.GetAttribute("Name", string.Empty);
					// An unrecognized or missing Type attribute gives Invalid.
					constDef.type = ExpressionNode.GetValueTypeFromString(constNode.GetAttribute("Type", string.Empty));
					constDict.Add(constDef.name, constDef);
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionNode"/> class.
		/// </summary>
		/// <param name="exp">The exp.</param>
		public ExpressionNode(string exp)
		{
			// Only stores the text; type stays UNKNOWN and startPos 0 until Parse classifies the
			// node and its parent sets the position.
			this.expression = exp;
		}

		#endregion
		#region	Interface Members

		/// <summary>
		/// Clone itself.
		/// </summary>
		/// <returns>The clone of self.</returns>
		public object Clone()
		{
			// MemberwiseClone copies the fields shallowly; clearing childrenNode makes the copy a
			// standalone node, which is what the RPN list needs, and lets ConstructFromRPNArray
			// attach children to copies without touching the source tree.
			object node = this.MemberwiseClone();

			(node as ExpressionNode).childrenNode = null;
			return node;
		}

		/// <summary>
		/// Exact, case-sensitive match on the type names; anything else, including an empty
		/// attribute, yields Invalid.
		/// </summary>
		private static VariableTypes GetValueTypeFromString(string typeStr)
		{
			VariableTypes type = VariableTypes.Invalid;

			switch (typeStr)
			{
				case STR_INT:
					type = VariableTypes.Int32;
					break;
				case STR_LONG:
					type = VariableTypes.Int64;
					break;
				case STR_FLOAT:
					type = VariableTypes.Real;
					break;
				case STR_DOUBLE:
					type = VariableTypes.LReal;
					break;
				case STR_STRING:
					type = VariableTypes.String;
					break;
				case STR_WSTRING:
					type = VariableTypes.WString;
					break;
				case STR_VOID:
					type = VariableTypes.Void;
					break;
				case STR_BOOLEAN:
					type = VariableTypes.Bool;
					break;
			}

			return type;
		}

		/// <summary>
		/// Builds one FunctionDef from a method's Overload elements. The first overload fixes the
		/// parameter count, and any later overload with a different count makes the whole method
		/// rejected. A method with no overloads comes back with paramCount -1 and zero overloads, a
		/// count no call in Parse can match.
		/// </summary>
		private static bool LoadOverload(XPathNodeIterator nodes, out FunctionDef func)
		{
			int paramCnt = -1;
			List<OverloadDef> overLoads = new List<OverloadDef>();

			func = new FunctionDef();
			foreach (XPathNavigator node in nodes)
			{
				OverloadDef overload;
				List<ParameterDef> paramList = new List<ParameterDef>();

				overload = new OverloadDef();
				overload.rtn = GetValueTypeFromString(node.GetAttribute("ReturnType", string.Empty));
				foreach (XPathNavigator pInfo in node.Select("Parameters/Parameter"))
				{
					ParameterDef parmDef = new ParameterDef();

					parmDef.type = GetValueTypeFromString(pInfo.GetAttribute("Type", string.Empty));
					// A Void parameter discards all parameters collected so far for this overload
					// and stops reading, so the overload counts as taking none.
					if (parmDef.type == VariableTypes.Void)
					{
						paramList.Clear();
						break;
					}

					parmDef.name = pInfo.GetAttribute("Name", string.Empty);
					paramList.Add(parmDef);
				}

				// Save Overload Parameters
				if (paramCnt == -1)
				{
					// First Overload
					paramCnt = paramList.Count;
				}
				else if (paramCnt != paramList.Count)
				{
					// Parameter count not equal
					return false;
				}

				overload.paramDefs = paramList.ToArray();
				overLoads.Add(overload);
			}
			func.overloadDefs = overLoads.ToArray();
			func.overloadCount = overLoads.Count;
			func.paramCount = paramCnt;
			return true;
		}

		#endregion

		#region Functions

		/// <summary>
		/// Number of characters TrimStart removes; callers add it to startPos so positions keep
		/// pointing at the first non-blank character after trimming.
		/// </summary>
		private static int CountLeadingWhiteSpace(string valStr)
		{
			string trimStr = valStr.TrimStart();

			return valStr.Length - trimStr.Length;
		}

		/// <summary>
		/// Splits at separators that sit outside parentheses and reports where each piece starts in
		/// content. For "a, f(b, c)" with ',' it returns "a" and " f(b, c)" with offsets 0 and 2.
		/// Pieces keep their blanks, and at least one piece is returned, even for empty content.
		/// </summary>
		private string[] StringSegment(string content, char separator, out ushort[] offsets)
		{
			int parentheseCnt = 0;
			int startPos = 0;
			List<string> strArray = new List<string>();
			List<ushort> offsetArr = new List<ushort>();

			for (int i = 0; i < content.Length; i++)
			{
				if (content[i] == ParentheseLeft)
				{
					parentheseCnt++;
				}
				else if (content[i] == ParentheseRight)
				{
					parentheseCnt--;
				}
				else if (content[i] == separator && parentheseCnt == 0)
				{
					offsetArr.Add((ushort)startPos);
					strArray.Add(content.Substring(startPos, i - startPos));
					startPos = i + 1;
				}
			}

			// Handle the last one
			offsetArr.Add((ushort)startPos);
			// The text after the last separator, or the whole content when there was none, is the
			// final piece.
			strArray.Add(content.Substring(startPos, content.Length - startPos));
			offsets = offsetArr.ToArray();
			return strArray.ToArray();
		}

		/// <summary>
		/// Turns this node's text into a subtree. The text is trimmed, the split point is found
		/// with GetOperatorPos, and the node becomes a leaf, a call with one child per argument, or
		/// an operator with one or two children, each child parsed recursively. Errors return an
		/// Error code OR-ed with the low 16 bits of the offending startPos, and the first failing
		/// child stops the walk. dict supplies string literal values for leaf texts that match its
		/// keys.
		/// </summary>
		protected uint Parse(Dictionary<string, StringTbl> dict)
		{
			ushort opPos;
			string funcName;
			int opStrIdx;
			uint code;
			StringTbl tblVal;

			// startPos is moved before trimming so it points at the first non-blank character.
			startPos += CountLeadingWhiteSpace(expression);
			expression = expression.Trim();
			opStrIdx = GetOperatorPos(expression, out opPos, out funcName);

			if (opStrIdx < 0)
			{
				// String table entries are checked first, so a key wins over constant names,
				// boolean words and numbers.
				if (dict.TryGetValue(expression, out tblVal))
				{
					expression = tblVal.valStr;
					this.type = NodeType.STRING;
					return (ushort)Error.NO_ERROR;
				}

				if (constDict.TryGetValue(expression, out ConstantDef constDef))
				{
					// NAMED keeps its text as the constant name; Evaluate and Calculate look it up
					// later.
					this.type = NodeType.NAMED;
					return (ushort)Error.NO_ERROR;
				}

				// Boolean words are matched case-insensitively and stored upper-case, so "yes"
				// becomes YES with type TRUE.
				switch (expression.ToUpper())
				{
					case YES:
						expression = YES;
						this.type = NodeType.TRUE;
						break;
					case NO:
						expression = NO;
						this.type = NodeType.FALSE;
						break;
					case TRUE:
						expression = TRUE;
						this.type = NodeType.TRUE;
						break;
					case FALSE:
						expression = FALSE;
						this.type = NodeType.FALSE;
						break;
					case ON:
						expression = ON;
						this.type = NodeType.TRUE;
						break;
					case OFF:
						expression = OFF;
						this.type = NodeType.FALSE;
						break;
					default:
						// An empty operand, as in "max(1, )", is a syntax error
						if (expression.Length == 0)
						{
							return (uint)Error.EXP_SYNTAX_SYMBOL | (ushort)this.startPos;
						}

						// May be a number
						if (char.IsDigit(expression[0]))
						{
							// Check integer or float
							if (expression.IndexOf('.') != -1)
							{
								// Text starting with a digit and containing '.' must parse as a
								// float; the value is only checked here, and Calculate parses the
								// text again as a double.
								float f = 0.0F;

								if (!float.TryParse(expression, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
								{
									return (uint)Error.EXP_SYNTAX_NUMBER | (ushort)this.startPos;
								}

								this.type = NodeType.FLOAT;
							}
							else
							{
								int val = 0;

								// Invariant culture, integer style: text outside the int range,
								// such as "3000000000", or with letters, such as "0x1F", returns
								// EXP_SYNTAX_NUMBER.
								if (!int.TryParse(expression, NumberStyles.Integer, CultureInfo.InvariantCulture, out val))
								{
									return (uint)Error.EXP_SYNTAX_NUMBER | (ushort)this.startPos;
								}

								this.type = NodeType.INT;
							}
						}
						else 
						{
							// may be variable
							if (expression.IndexOf(' ') != -1)
							{
								// Remaining text is taken as a variable name only when it has no
								// space; "a b" is reported as a bad symbol.
								return (uint)Error.EXP_SYNTAX_SYMBOL | (ushort)this.startPos;
							}

							// Whether the variable exists is checked later by Validate and
							// Calculate through their callbacks.
							this.type = NodeType.VARIABLE;
						}
						break;
				}

				return (ushort)Error.NO_ERROR;
			}

			if (opPos == (ushort)Ops.FUNCTION)
			{
				// The arguments are the text after the name with its enclosing parentheses
				// removed; an empty result means a call with no arguments, accepted only when the
				// definition takes none.
				string str = RemoveBracket(expression.Substring(opStrIdx + funcName.Length));

				if (string.IsNullOrEmpty(str))
				{
					if (funcDict[funcName].paramCount != 0)
					{
						return (uint)Error.EXP_SYNTAX_FUNCTION | (ushort)this.startPos;
					}
				}
				else
				{
					ushort[] offsets;
					// Commas inside nested calls or brackets do not split, so "max(a, min(b, c))"
					// yields two arguments.
					string[] exps = StringSegment(str, Comma, out offsets);

					if (exps.Length != funcDict[funcName].paramCount)
					{
						return (uint)Error.EXP_SYNTAX_FUNCTION | (ushort)this.startPos;
					}

					// Children are created only for non-empty argument lists; a zero-argument call
					// keeps childrenNode null, which Validate handles separately.
					this.childrenNode = new ExpressionNode[exps.Length];
					for (int i = 0; i < this.childrenNode.Length; i++)
					{
						this.childrenNode[i] = new ExpressionNode(RemoveBracket(exps[i]));
						// Child positions add 1 for the '('. For "max(a, b)" at position 0, the
						// second segment " b" has offset 2, so its startPos is 0 + 3 + 1 + 2 = 6.
						// Adding the blanks that RemoveBracket trims moves it past the blank to 7.
						this.childrenNode[i].startPos = this.startPos + funcName.Length + 1 + offsets[i] + CountLeadingWhiteSpace(exps[i]);
						code = this.childrenNode[i].Parse(dict);
						if (code != (ushort)Error.NO_ERROR)
						{
							return code;
						}
					}
				}

				// Store the value
				this.type = NodeType.FUNCTION;
				this.opValue = (ushort)Ops.FUNCTION;
				// The node's text is reduced to the bare function name, which Evaluate, Validate
				// and Calculate use as their lookup key.
				this.expression = this.expression.Substring(opStrIdx, funcName.Length);

				return (ushort)Error.NO_ERROR;
			}

			// Store the value
			this.type = NodeType.OPERATOR;
			this.opValue = opPos;

			// Assume unary operator
			int rightIdx;
			
			// IF is the only operator marked UNARY that takes a left operand, the condition; the
			// truly unary operators keep only the right side.
			if (opPos == (ushort)Ops.IF || operators[opPos].OpCount == (ushort)OpCount.BINARY)
			{
				// The text left of the operator, with enclosing brackets removed, becomes child 0;
				// it keeps this node's original startPos.
				string leftStr = RemoveBracket(expression.Substring(0, opStrIdx));

				if (string.IsNullOrEmpty(leftStr))
				{
					return (uint)Error.EXP_SYNTAX_OPERATOR_OPERANDS | (ushort)this.startPos;
				}

				this.childrenNode = new ExpressionNode[2];
				this.childrenNode[0] = new ExpressionNode(leftStr);
				this.childrenNode[0].startPos = this.startPos;
				code = this.childrenNode[0].Parse(dict);
				if (code != (ushort)Error.NO_ERROR)
				{
					return code;
				}

				// A colon may only appear as the right child of '?'. Because the leftmost '?' or
				// ':' at depth 0 is chosen, a colon reaches a left child only from bracketed text,
				// as in "(a : b) ? c : d", or below a looser operator, as in "a : b = c".
				if (this.childrenNode[0].opValue == (ushort)Ops.ELSE)
				{
					return (uint)Error.EXP_SYNTAX_COLON | (ushort)this.childrenNode[0].startPos;
				}

				// Fnd the right hand side (the rest part of the expression)
				rightIdx = 1;
			}
			else
			{
				// For unary operator, only right hand side is involved.
				this.childrenNode = new ExpressionNode[1];
				rightIdx = 0;
			}

			// The processing of other values should be identical
			this.startPos += opStrIdx;
			// Everything after the operator symbol is the right operand; for '?' that is the whole
			// "a : b" part.
			string rightStr = expression.Substring(opStrIdx + operators[opPos].OpText.Length);
			int leadingBlanks = CountLeadingWhiteSpace(rightStr);

			rightStr = RemoveBracket(rightStr.Trim());
			// An empty right side, as in "a +", or unbalanced brackets, which RemoveBracket turns
			// into an empty string, report a missing operand.
			if (string.IsNullOrEmpty(rightStr))
			{
				return (uint)Error.EXP_SYNTAX_OPERATOR_OPERAND | (ushort)(this.startPos - opStrIdx);
			}

			this.childrenNode[rightIdx] = new ExpressionNode(rightStr);
			this.childrenNode[rightIdx].startPos = leadingBlanks + this.startPos + opStrIdx + operators[opPos].OpText.Length;
			code = this.childrenNode[rightIdx].Parse(dict);
			if (code != (ushort)Error.NO_ERROR)
			{
				return code;
			}

			// "c ? a" without a colon is rejected: the right child of IF must be an ELSE node.
			if (this.opValue == (ushort)Ops.IF && this.childrenNode[rightIdx].opValue != (ushort)Ops.ELSE)
			{
				return (uint)Error.EXP_SYNTAX_CONDITIONAL | (ushort)this.startPos;
			}

			// An ELSE node is only allowed as the right child of IF, so "x = a : b" is rejected
			// with the colon's position.
			if (this.opValue != (ushort)Ops.IF && this.childrenNode[rightIdx].opValue == (ushort)Ops.ELSE)
			{
				return (uint)Error.EXP_SYNTAX_COLON | (ushort)this.childrenNode[rightIdx].startPos;
			}

			// The assignment target must be a plain variable; "1 = x" or "(a + b) = c" fail here.
			if (this.opValue == (ushort)Ops.ASSIGN && (ushort)this.childrenNode[0].type != (ushort)NodeType.VARIABLE)
			{
				return (uint)Error.EXP_ASSIGN_NEED_VARIABLE | (ushort)this.childrenNode[0].startPos;
			}

			// Store the value
			this.expression = this.expression.Substring(opStrIdx, operators[opPos].OpText.Length);
			return (ushort)Error.NO_ERROR;
		}

		/// <summary>
		/// Strips enclosing parentheses only when the first '(' is closed by the final ')'. "(a +
		/// b)" gives "a + b", "((a))" gives "a" through recursion, and "(a) * (b)" is returned
		/// unchanged because the depth reaches zero before the end. The result is trimmed; an empty
		/// string means nothing was left or the brackets did not balance.
		/// </summary>
		protected static string RemoveBracket(string str)
		{
			int parentheseCount = 0;
			string result = str.Trim();

			// Case handling like this: (x > y) && z
			if (result.Length > 1 && result[0] == ParentheseLeft && result[result.Length - 1] != ExpressionNode.ParentheseRight)
			{
				return result;
			}

			// Eliminate the bracket
			if (result.Length < 1)
			{
				return string.Empty;
			}

			if (result[0] != ParentheseLeft || result[result.Length - 1] != ParentheseRight)
			{
				return result;
			}

			// Trim the first parenthese from left and right
			parentheseCount++;
			// Scans between the outer pair with the depth starting at 1 for the opening '('.
			for (int i = 1; i < result.Length - 1; i++)
			{
				if (result[i] == ParentheseLeft)
				{
					parentheseCount++;
				}
				else if (result[i] == ParentheseRight)
				{
					parentheseCount--;
				}

				// If ( a + b ) * (a - b) , return directly
				if (parentheseCount == 0)
				{
					// The first '(' closed before the last character, so the outer pair is not one
					// group.
					return result;
				}
			}

			// A depth other than 1 at the end, as in "((a)", means the brackets do not balance;
			// Parse reports the empty result as a missing operand or a bad symbol.
			if (parentheseCount != 1)
			{
				// Invalid expression
				return string.Empty;
			}

			result = result.Substring(1, result.Length - 2);
			if (!string.IsNullOrEmpty(result) && result[0] == ParentheseLeft)
			{
				// Check recursively
				return RemoveBracket(result.Trim());
			}

			return result;
		}

		/// <summary>
		/// Recognizes what starts at the beginning of exp, which GetOperatorPos passes as the rest
		/// of the expression from its current index. A call matches when the text before the first
		/// '(' equals a funcDict key exactly, so "max (a, b)" with a blank is not a call.
		/// Two-character operators are found by peeking at the second character; '+' and '-' come
		/// back as binary here.
		/// </summary>
		private static bool TryMatch(string exp, out ushort opIndex, out string funcName)
		{
			funcName = string.Empty;
			opIndex = (ushort)Ops.UNKNOWN;

			// Check function first
			int idx = exp.IndexOf(ParentheseLeft);

			// idx must be above 0, so a bare '(' is never taken as a call.
			if (idx > 0)
			{
				string funcTmp = exp.Substring(0, idx);

				if (funcDict.TryGetValue(funcTmp, out FunctionDef funcDef))
				{
					opIndex = (ushort)Ops.FUNCTION;
					funcName = funcTmp;
					return true;
				}
			}

			// exp is never empty here, since GetOperatorPos only passes suffixes that start at an
			// index inside the string.
			switch (exp[0])
			{
				case '|':
					if (exp.Length > 1 && exp[1] == '|')
					{
						opIndex = (ushort)Ops.OR;
					}
					else
					{
						opIndex = (ushort)Ops.LOR;
					}

					return true;
				case '&':
					if (exp.Length > 1 && exp[1] == '&')
					{
						opIndex = (ushort)Ops.AND;
					}
					else
					{
						opIndex = (ushort)Ops.LAND;
					}

					return true;
				case '=':
					if (exp.Length > 1 && exp[1] == '=')
					{
						opIndex = (ushort)Ops.EQUAL;
					}
					else
					{
						opIndex = (ushort)Ops.ASSIGN;
					}

					return true;
				case '!':
					if (exp.Length > 1 && exp[1] == '=')
					{
						opIndex = (ushort)Ops.NOTEQUAL;
					}
					else
					{
						opIndex = (ushort)Ops.NOT;
					}

					return true;
				case '>':
					opIndex = (ushort)Ops.GT;
					if (exp.Length > 1)
					{
						if (exp[1] == '=')
						{
							opIndex = (ushort)Ops.GE;
						}
						else if (exp[1] == '>')
						{
							opIndex = (ushort)Ops.RIGHT;
						}
					}

					return true;
				case '<':
					opIndex = (ushort)Ops.LT;
					if (exp.Length > 1)
					{
						if (exp[1] == '=')
						{
							opIndex = (ushort)Ops.LE;
						}
						else if (exp[1] == '<')
						{
							opIndex = (ushort)Ops.LEFT;
						}
					}

					return true;
				case '+':
					opIndex = (ushort)Ops.PLUS;
					return true;
				case '-':
					opIndex = (ushort)Ops.MINUS;
					return true;
				case '*':
					opIndex = (ushort)Ops.MULTIPLY;
					return true;
				case '/':
					opIndex = (ushort)Ops.DIVIDE;
					return true;
				case '%':
					opIndex = (ushort)Ops.MOD;
					return true;
				case '^':
					opIndex = (ushort)Ops.LXOR;
					return true;
				case '~':
					opIndex = (ushort)Ops.INVERT;
					return true;
				case '?':
					opIndex = (ushort)Ops.IF;
					return true;
				case ':':
					opIndex = (ushort)Ops.ELSE;
					return true;
				default:
					// Letters, digits, dots, quotes and the like are not operators; the caller
					// moves on by one character.
					break;
			}

			// Can not identify
			return false;
		}

		/// <summary>
		/// Picks the operator to split on: the one with the lowest priority outside all
		/// parentheses. Equal priorities resolve to the rightmost, so "a - b - c" splits at the
		/// second '-' and becomes (a - b) - c; for a sign or inversion to the leftmost, so "- -a" is
		/// -(-a). A function is chosen only when no operator lies at depth 0, since MAX_PRIORITY is
		/// above every operator's priority. Returns the index in expression, or -1 when nothing
		/// matches, in which case the text is a leaf.
		/// </summary>
		private static int GetOperatorPos(string expression, out ushort opIndex, out string funcName)
		{
			int pos = -1;
			int parentheseCnt = 0;
			int tmpPriority;
			int priority = MAX_PRIORITY + 1;
			int exp_len = 0;
			// Index just past the last matched operator; it starts at -1 so only index 0 marks a
			// leading sign at the start.
			int lstIdx = -1;

			funcName = string.Empty;
			opIndex = (ushort)Ops.UNKNOWN;

			if (string.IsNullOrEmpty(expression))
			{
				return -1;
			}

			while (exp_len < expression.Length)
			{
				// Blanks and tabs never start an operator and are skipped.
				if (expression[exp_len] == ' ' || expression[exp_len] == '\t')
				{
					if (exp_len == lstIdx)
					{
						lstIdx++;
					}

					exp_len++;
					continue;
				}

				if (expression[exp_len] == ParentheseLeft)
				{
					// Depth counts unmatched '(' so far; only candidates at depth 0 can be chosen,
					// but matching still runs inside brackets so nested symbols are stepped over
					// whole.
					parentheseCnt++;
					exp_len++;
					continue;
				}

				if (expression[exp_len] == ParentheseRight)
				{
					parentheseCnt--;
					exp_len++;
					continue;
				}

				// Try to match the operator
				if (TryMatch(expression.Substring(exp_len), out ushort op, out string func))
				{
					// lstIdx is the index just past the previous operator and the blanks after it, so
					// a sign is unary when it is the first character or follows an operator. In
					// "a*-b" and "a * - b" the '-' becomes NEGATIVE (priority 13) and the split is at '*'.
					if (exp_len == 0 || exp_len == lstIdx)
					{
						// The 1st char or the last matched operator is the prefix of this operator
						switch(op)
						{
							case (ushort)Ops.PLUS:
								op = (ushort)Ops.POSITIVE;
								break;
							case (ushort)Ops.MINUS:
								op = (ushort)Ops.NEGATIVE;
								break;
						}
					}

					// FUNCTION has no entry in operators, so its priority comes from MAX_PRIORITY.
					if (op == (ushort)Ops.FUNCTION)
					{
						tmpPriority = MAX_PRIORITY;
					}
					else
					{
						tmpPriority = (int)operators[op].Priority;
					}

					// Operators are 1~13
					// Functions are always MAX_PRIORITY
					if (parentheseCnt == 0 && tmpPriority <= priority)
					{
						// Once a call is chosen, a later call at depth 0 does not replace it, so
						// the leftmost call wins.
						if ((opIndex == (ushort)Ops.FUNCTION && op == (ushort)Ops.FUNCTION) == false)
						{
							// * ? : should always consider right to left, and so should a sign or an
							// inversion before another, as in "- -a" or "!!a"
							if (!((opIndex == (ushort)Ops.IF || opIndex == (ushort)Ops.ELSE)
								&& (op == (ushort)Ops.IF || op == (ushort)Ops.ELSE))
								&& !(tmpPriority == priority && operators[op].OpCount == (ushort)OpCount.UNARY))
							{
								// A looser operator later in the text replaces a tighter one: in
								// "!a == b" the '!' (13) is chosen first, then '==' (8) replaces
								// it, giving (!a) == b.
								priority = tmpPriority;
								pos = exp_len;
								opIndex = op;
								funcName = func;
							}
						}
					}

					// Increase exp_len
					exp_len += op == (ushort)Ops.FUNCTION ? func.Length : operators[op].OpText.Length;
					lstIdx = exp_len;
				}
				else
				{
					exp_len++;
				}
			}

			// pos stays -1 when nothing was found at depth 0, and Parse then treats the text as a
			// leaf.
			return pos;
		}

		#endregion

		#region ToString/Check

		/// <summary>
		/// Convert to string
		/// </summary>
		/// <returns>The text</returns>
		public override string ToString()
		{
			// The default format is "R", the postfix form.
			return ToString("R", CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Convert to string
		/// </summary>
		/// <param name="format">Format type: "R" "I" "P", default "R"</param>
		/// <returns>The formatted text</returns>
		public string ToString(string format)
		{
			return ToString(format, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Convert to string
		/// </summary>
		/// <param name="format">Format type: "R" "I" "P", default "R"</param>
		/// <param name="provider">Culture provider</param>
		/// <returns>The formatted text</returns>
		public string ToString(string format, IFormatProvider provider)
		{
			if (string.IsNullOrEmpty(format))
			{
				format = "R";
			}

			if (provider == null)
			{
				provider = CultureInfo.CurrentCulture;
			}

			// Format letters are case-insensitive; an unknown letter gives an empty string.
			switch (format.ToUpperInvariant())
			{
				case "R":
					return this.TraversePostfix();
				case "I":
					return this.TraverseInfix();
				case "P":
					return this.TraversePolish();
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Appends clones of the subtree's nodes in postfix order. '?' is special: its condition
		/// comes first, then the IF node, then the ELSE subtree, so "c ? a : b" yields c, ?, a, b,
		/// :, the order ConstructFromRPNArray depends on. An IF node without exactly two children
		/// adds nothing for its whole subtree.
		/// </summary>
		protected static void TraverseRPNNode(List<ExpressionNode> nodes, ExpressionNode node)
		{
			// IF?ELSE needs special traverse
			if (node.opValue == (ushort)Ops.IF)
			{
				if (node.childrenNode == null || node.childrenNode.Length != 2)
				{
					return;
				}

				TraverseRPNNode(nodes, node.childrenNode[0]);
				nodes.Add((ExpressionNode)node.Clone());
				TraverseRPNNode(nodes, node.childrenNode[1]);
			}
			else
			{
				// Compute children's values
				if (node.childrenNode != null && node.childrenNode.Length != 0)
				{
					for (int i = 0; i < node.childrenNode.Length; i++)
					{
						TraverseRPNNode(nodes, node.childrenNode[i]);
					}
				}

				nodes.Add((ExpressionNode)node.Clone());
			}
		}

		/// <summary>
		/// Concatenates node texts in the same order as TraverseRPNNode with no separators, quoting
		/// STRING nodes; "a + b * c" gives "abc*+".
		/// </summary>
		private string TraversePostfix()
		{
			string result = string.Empty;

			// IF?ELSE
			if (this.opValue == (ushort)Ops.IF)
			{
				if (this.childrenNode == null || this.childrenNode.Length != 2)
				{
					return result;
				}

				result += this.childrenNode[0].TraversePostfix();
				result += this.expression;
				result += this.childrenNode[1].TraversePostfix();
			}
			else
			{
				// Compute children's values
				if (this.childrenNode != null)
				{
					for (int i = 0; i < this.childrenNode.Length; i++)
					{
						result += this.childrenNode[i].TraversePostfix();
					}
				}

				// Add myself
				if (this.type == NodeType.STRING)
				{
					result = result + '"' + this.expression + '"';
				}
				else
				{
					result += this.expression;
				}
			}

			// The end!
			return result;
		}

		/// <summary>
		/// Rebuilds readable text: calls as name(arg, arg), binary operators with a blank on each
		/// side, unary operators as a blank and the symbol in front. A child operator is wrapped in
		/// parentheses only when its priority is lower than this node's, so the tree for "(a + b) *
		/// c" prints with its brackets while "a * b + c" prints none.
		/// </summary>
		private string TraverseInfix()
		{
			string result = string.Empty;

			// Special process
			if (this.type == NodeType.FUNCTION)
			{
				result = result + this.expression + '(';
				if (this.childrenNode != null)
				{
					for (int i = 0; i < this.childrenNode.Length; i++)
					{
						if (i > 0)
						{
							result += ", ";
						}

						result += this.childrenNode[i].TraverseInfix();
					}
				}

				result += ')';
				return result;
			}

			// IF?ELSE statement
			if (this.opValue == (ushort)Ops.IF)
			{
				if (this.childrenNode == null || this.childrenNode.Length != 2)
				{
					return result;
				}

				result += this.childrenNode[0].TraverseInfix();
				result = result + ' ' + this.expression + ' ';
				result += this.childrenNode[1].TraverseInfix();
				return result;
			}

			// Check children relation
			bool notLeaf = this.childrenNode != null && this.childrenNode.Length != 0;
			bool twoChildren = this.childrenNode != null && this.childrenNode.Length > 1;
			bool parentePriority = (this.type == NodeType.OPERATOR && notLeaf
				&& this.childrenNode[0].type == NodeType.OPERATOR && ExpressionNode.operators[this.opValue].Priority > ExpressionNode.operators[this.childrenNode[0].opValue].Priority);
			string str;

			// Search for my own expression if unary
			if (this.type == NodeType.OPERATOR && ExpressionNode.operators[this.opValue].OpCount == (ushort)OpCount.UNARY)
			{
				// Unary symbols go before their operand, so "-a" prints as " -a".
				result = result + ' ' + this.expression;
			}

			// Go left first as the node is evaluating left first
			if (notLeaf == true)
			{
				str = this.childrenNode[0].TraverseInfix();

				// In front of myself
				if (parentePriority)
				{
					result = result + '(' + str + ')';
				}
				else
				{
					result += str;
				}
			}

			// Overwrite the expression with string formatted for binary operators
			if (this.type == NodeType.OPERATOR)
			{
				if (ExpressionNode.operators[this.opValue].OpCount == (ushort)OpCount.BINARY)
				{
					result = result + ' ' + this.expression + ' ';
				}
			}
			else if (this.type == NodeType.STRING)
			{
				result = result + '"' + this.expression + '"';
			}
			else
			{
				// Add myself
				result += this.expression;
			}

			// Recomputed for the right child with the same priority rule.
			parentePriority = (this.type == NodeType.OPERATOR && twoChildren
				&& this.childrenNode[1].type == NodeType.OPERATOR && ExpressionNode.operators[this.opValue].Priority > ExpressionNode.operators[this.childrenNode[1].opValue].Priority);

			// Go right second
			if (twoChildren == true)
			{
				str = this.childrenNode[1].TraverseInfix();

				// In front of myself
				if (parentePriority)
				{
					result = result + '(' + str + ')';
				}
				else
				{
					result += str;
				}
			}

			return result;
		}

		/// <summary>
		/// Prefix order, node text before its children, with no separators or brackets: "a + b * c"
		/// gives "+a*bc". The conditional is not special-cased here, so "c ? a : b" gives "?c:ab".
		/// </summary>
		private string TraversePolish()
		{
			string result = string.Empty;

			// Format as function calling
			// Add myself
			if (this.type == NodeType.STRING)
			{
				result = result + '"' + this.expression + '"';
			}
			else
			{
				result += this.expression;
			}

			// Compute children's values
			if (this.childrenNode != null)
			{
				for (int i = 0; i < this.childrenNode.Length; i++)
				{
					result += this.childrenNode[i].TraversePolish();
				}
			}

			// The end!
			return result;
		}
		#endregion

		#region Evaluate

		/// <summary>
		/// Infers the subtree's result type without computing values, asking varQueryFunc for
		/// variable types. Validate calls it at each level after checking the operands.
		/// </summary>
		public VariableTypes Evaluate(Func<string, VariableTypes> varQueryFunc)
		{
			// A conditional takes the type of its ELSE child, which combines the two branch types:
			// "c ? 1 : 2.5" is Int32 against Real and so Real.
			if(this.opValue == (ushort)Ops.IF)
			{
				if(this.childrenNode == null || this.childrenNode.Length != 2)
				{
					return VariableTypes.Invalid;
				}

				return childrenNode[1].Evaluate(varQueryFunc);
			}

			if (this.type == NodeType.OPERATOR)
			{
				// Comparison and logical operators, including '!', have Result Bool and report
				// Bool without looking at their operands.
				uint result = ExpressionNode.operators[this.opValue].Result;

				// Bool is the minority
				if (result == (uint)VariableTypes.Bool)
				{
					return (VariableTypes)result;
				}

				// Sign and bit inversion pass their operand's type through.
				if (ExpressionNode.operators[this.opValue].OpCount == (ushort)OpCount.UNARY)
				{
					if (this.childrenNode == null || this.childrenNode.Length != 1)
					{
						return VariableTypes.Invalid;
					}

					// Special process
					return childrenNode[0].Evaluate(varQueryFunc);
				}
				else
				{
					// Compare two operant's value type, go to floating-point control if needed
					VariableTypes leftResult = this.childrenNode[0].Evaluate(varQueryFunc);
					VariableTypes rightResult = this.childrenNode[1].Evaluate(varQueryFunc);

					// A Void or Invalid operand makes the whole result Invalid.
					if (leftResult == VariableTypes.Void || leftResult == VariableTypes.Invalid
						|| rightResult == VariableTypes.Void || rightResult == VariableTypes.Invalid)
					{
						return VariableTypes.Invalid;
					}

					// Guarantee ASSIGN operator returns left child type
					if (opValue == (ushort)Ops.ASSIGN)
					{
						// Assignment reports the target's type, so "x = 1.5" with an Int32 x is
						// Int32.
						return leftResult;
					}

					if (leftResult == rightResult)
					{
						return leftResult;
					}

					// Differing types where one has rank 0, such as String with Int32, cannot be
					// combined.
					if (v2lTbl[leftResult] == 0 || v2lTbl[rightResult] == 0)
					{
						// There is a type not suitable
						return VariableTypes.Invalid;
					}

					// Floating-point operator will result in floating-point value
					if (v2lTbl[leftResult] <= v2lTbl[rightResult])
					{
						return rightResult;
					}

					return leftResult;
				}
			}
			else
			{
				if ((ushort)this.type == (ushort)NodeType.VARIABLE)
				{
					// Find from caller
					return varQueryFunc.Invoke(this.expression);
				}

				// Convert
				if (this.type == NodeType.FUNCTION)
				{
					// A call's type is the first overload's return type, whatever the argument
					// types.
					return funcDict[this.expression].overloadDefs[0].rtn;
				}

				// Booleans
				if ((ushort)this.type >= (ushort)NodeType.BOOLEAN_START && (ushort)this.type <= (ushort)NodeType.BOOLEAN_END)
				{
					return VariableTypes.Bool;
				}

				// NAMED must be tested before the constant range below, because its value also
				// lies above CONSTANT_START.
				if (type == NodeType.NAMED)
				{
					return constDict[expression].type;
				}

				// Remaining literal kinds go through typeTbl; UNKNOWN and HEX fall through to
				// Invalid.
				if ((ushort)this.type >= (ushort)NodeType.CONSTANT_START)
				{
					VariableTypes type;

					if (typeTbl.TryGetValue(this.type, out type))
					{
						return type;
					}

					return VariableTypes.Invalid;
				}
				else
				{
					// Variables and operators are handled above
					return VariableTypes.Invalid;
				}
			}
		}
		#endregion

		#region public Update

		/// <summary>
		/// Renames this node only, and only when it is a VARIABLE whose text equals oldName exactly
		/// (ordinal, case-sensitive); child nodes are not visited.
		/// </summary>
		public void UpdateVariable(string oldName, string newName, bool nodeOnly)
		{
			if ((ushort)this.type != (ushort)NodeType.VARIABLE)
			{
				return;
			}

			if (this.expression != oldName)
			{
				return;
			}

			this.expression = newName;
		}
		#endregion

		#region Calculation
		/// <summary>
		/// Computes operand values through Calculate. Both and RightOnly need exactly two children,
		/// LeftOnly at least one. A failing left operand returns its code before the right one is
		/// computed, and outputs that were not computed stay null.
		/// </summary>
		private uint GetLRValue(Func<string, object> symbolQueryFunc, out object lValue, out object rValue, LRFlag flag = LRFlag.Both)
		{
			lValue = null;
			rValue = null;

			// No operand
			if (this.childrenNode == null || this.childrenNode.Length == 0)
			{
				return (ushort)Error.EXP_NO_OPERAND;
			}

			// Not exactly 2 operands
			if (flag != LRFlag.LeftOnly && this.childrenNode.Length != 2)
			{
				return (ushort)Error.EXP_INVALID_OPERANDS;
			}

			// Compute left value
			uint code = (ushort)Error.NO_ERROR;

			if (flag != LRFlag.RightOnly)
			{
				code = childrenNode[0].Calculate(symbolQueryFunc, out lValue);
				if (code != (ushort)Error.NO_ERROR)
				{
					return code;
				}
			}

			// Compute right value
			if (flag != LRFlag.LeftOnly)
			{
				code = childrenNode[1].Calculate(symbolQueryFunc, out rValue);
			}

			return code;
		}

		/// <summary>
		/// Calculates value.
		/// </summary>
		/// <returns>
		/// The error code. 0 means no error.
		/// </returns>
		protected uint Calculate(Func<string, object> symbolQueryFunc, out object result)
		{
			uint code = (ushort)Error.NO_ERROR;
			object lValue;
			object rValue;
			string strResult;
			double numResult;
			bool boolResult;
			double d = 0;

			// Suppress compiler warning.
			result = null;

			// Function
			if (this.type == NodeType.FUNCTION)
			{
				// Calls are dispatched by funcTbl on the node's text; a name missing from it
				// returns EXP_INVALID_OPERATION.
				if (funcTbl.TryGetValue(this.expression, out FuncID funcID))
				{
					switch (funcID)
					{
						case FuncID.ABS:
							// Single-argument math functions take child 0 only and require a
							// double.
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Abs((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.ACOS:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Acos((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.ASIN:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Asin((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.ATAN:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Atan((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.ATAN2:
							// Two-argument functions need exactly two children, both doubles;
							// Math.Atan2 takes y first, then x.
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
							{
								numResult = Math.Atan2((double)lValue, (double)rValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.CEIL:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Ceiling((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.COS:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Cos((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.COSH:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Cosh((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.EXP:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Exp((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.FLOOR:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Floor((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.IEEEREM:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
							if (code != ((ushort)Error.NO_ERROR))
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
							{
								numResult = Math.IEEERemainder((double)lValue, (double)rValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.LOG:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Log((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.LOG10:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Log10((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.MAX:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
							{
								numResult = Math.Max((double)lValue, (double)rValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.MIN:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
							{
								numResult = Math.Min((double)lValue, (double)rValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.POW:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
							{
								numResult = Math.Pow((double)lValue, (double)rValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.RAND:
							code = (ushort)Error.NO_ERROR;
							// Takes no arguments and uses the shared thread-safe Random instance.
							Random rnd = Random.Shared;
							// A fraction from 0 up to, but not including, 1.
							numResult = rnd.NextDouble();
							result = numResult;
							break;
						case FuncID.RINT:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								// Adds 0.5 and truncates toward zero: 2.5 gives 3, 2.4 gives 2,
								// and -2.5 gives -2 because -2.0 truncates to -2.
								numResult = (int)((double)lValue + 0.5);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.ROUND:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								// Math.Round without a mode rounds midpoints to the even
								// neighbour: 2.5 gives 2 and 3.5 gives 4.
								numResult = Math.Round((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.SIGN:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								// Math.Sign returns -1, 0 or 1, stored as a double.
								numResult = Math.Sign((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.SIN:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Sin((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.SINH:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Sinh((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.SQRT:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Sqrt((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.TAN:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Tan((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.TANH:
							code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
							if (code != (ushort)Error.NO_ERROR)
							{
								break;
							}

							if (lValue != null && lValue.GetType() == typeof(double))
							{
								numResult = Math.Tanh((double)lValue);
								result = numResult;
								break;
							}

							code = (ushort)Error.EXP_INVALID_OPERAND;
							break;
						case FuncID.LOOKUP:
							// Table.Lookup needs four arguments, computed in order: table name,
							// key, line index and column name. The name and column are cast to
							// string and the line index is read with int.Parse of its text, so a
							// non-string name or a fractional index such as 1.5 throws instead of
							// returning a code. Without a loaded project the result is null with
							// NO_ERROR.
							if (this.childrenNode.Length == 4)
							{
								object tblNamVal;
								object keyVal;
								object lineIdxVal;
								object colNamVal;

								code = this.childrenNode[0].Calculate(symbolQueryFunc, out tblNamVal);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								code = this.childrenNode[1].Calculate(symbolQueryFunc, out keyVal);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								code = this.childrenNode[2].Calculate(symbolQueryFunc, out lineIdxVal);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								code = this.childrenNode[3].Calculate(symbolQueryFunc, out colNamVal);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								// Lookup Table
								string lookupVal = null;

								if (Global.Project != null)
								{
									lookupVal = Global.Project.Tables.Lookup((string)tblNamVal, keyVal.ToString(), int.Parse(lineIdxVal.ToString()), (string)colNamVal);
								}

								result = lookupVal;
								code = (ushort)Error.NO_ERROR;
								break;
							}

							// Invalid syntax
							code = (ushort)Error.EXP_INVALID_OPERATION;
							break;
						case FuncID.EXPAND:
							if (this.childrenNode.Length == 1)
							{
								object dynVal;

								code = this.childrenNode[0].Calculate(symbolQueryFunc, out dynVal);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								// Expand dynamic content
								DynamicText dyn = new DynamicText();
								// The argument's ToString text is handed to DynamicText.Expand,
								// and the returned string becomes the result.
								string expResult = dyn.Expand(dynVal.ToString());

								result = expResult;
								code = (ushort)Error.NO_ERROR;
								break;
							}

							// Invalid syntax
							code = (ushort)Error.EXP_INVALID_OPERATION;
							break;
						case FuncID.TTS_INIT:
							// Takes no arguments; the result is true whatever the platform call
							// does.
							Global.Platform.InitTTS();
							result = true;	// Always return true
							code = (ushort)Error.NO_ERROR;
							break;
						case FuncID.TTS_SPEAK:
							if (this.childrenNode.Length == 1)
							{
								object strVal;

								code = this.childrenNode[0].Calculate(symbolQueryFunc, out strVal);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								// Speak's return value becomes the result.
								result = Global.Platform.Speak(strVal.ToString());
								code = (ushort)Error.NO_ERROR;
								break;
							}

							// Invalid syntax
							code = (ushort)Error.EXP_INVALID_OPERATION;
							break;
						case FuncID.TTS_SET_RATE:
							if (this.childrenNode.Length == 1)
							{
								object valObj;

								code = this.childrenNode[0].Calculate(symbolQueryFunc, out valObj);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								// float.Parse reads the argument's text with the current culture
								// and throws if it is not a number.
								result = Global.Platform.SetSpeechRate(float.Parse(valObj.ToString()));
								code = (ushort)Error.NO_ERROR;
								break;
							}

							// Invalid syntax
							code = (ushort)Error.EXP_INVALID_OPERATION;
							break;
						case FuncID.TTS_SET_PITCH:
							if (this.childrenNode.Length == 1)
							{
								object valObj;

								code = this.childrenNode[0].Calculate(symbolQueryFunc, out valObj);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								result = Global.Platform.SetSpeechPitch(float.Parse(valObj.ToString()));
								code = (ushort)Error.NO_ERROR;
								break;
							}

							// Invalid syntax
							code = (ushort)Error.EXP_INVALID_OPERATION;
							break;
						case FuncID.SOUND_PLAY:
							if (this.childrenNode.Length == 1)
							{
								object valObj;

								code = this.childrenNode[0].Calculate(symbolQueryFunc, out valObj);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								// A false return from Play sets EXP_INVALID_OPERATION while result
								// still holds false.
								bool boolValue = Global.Platform.Play(valObj.ToString());
								result = boolValue;
								code = (boolValue ? (ushort)Error.NO_ERROR : (ushort)Error.EXP_INVALID_OPERATION);
								break;
							}

							// Invalid syntax
							code = (ushort)Error.EXP_INVALID_OPERATION;
							break;
						case FuncID.SOUND_STOP:
							// No arguments; the same pass or fail mapping as Sound.Play.
							boolResult = Global.Platform.Stop();
							result = boolResult;
							code = (boolResult ? (ushort)Error.NO_ERROR : (ushort)Error.EXP_INVALID_OPERATION);
							break;
						case FuncID.SENSOR_INIT:		// Overload method is not usable, Sensor locator is implemented as convenient for expression usage.
							if (this.childrenNode.Length == 1)
							{
								object typeObj;

								code = this.childrenNode[0].Calculate(symbolQueryFunc, out typeObj);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								int type = -1;

								// int.TryParse leaves type 0 when the text is not an integer, as
								// for a double 2.5 whose text is "2.5".
								int.TryParse(typeObj.ToString(), out type);
								Global.Platform.LoadSensor(type);
								result = true;		// Always return true
								code = (ushort)Error.NO_ERROR;
								break;
							}

							// Invalid syntax
							code = (ushort)Error.EXP_INVALID_OPERATION;
							break;
						case FuncID.SENSOR_GET:
							if (this.childrenNode.Length == 2)
							{
								object typeObj;
								object idxObj;

								code = this.childrenNode[0].Calculate(symbolQueryFunc, out typeObj);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								code = this.childrenNode[1].Calculate(symbolQueryFunc, out idxObj);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								int type = -1;

								int.TryParse(typeObj.ToString(), out type);

								int idx = -1;

								int.TryParse(idxObj.ToString(), out idx);
								// An index at or beyond GetSensorValuesCount(type) gives result 0
								// with EXP_INVALID_OPERATION.
								if (idx < Global.Platform.GetSensorValuesCount(type))
								{
									result = Global.Platform.GetSensorValue(type, idx);
									code = (ushort)Error.NO_ERROR;
									break;
								}
								else
								{
									result = 0;
									code = (ushort)Error.EXP_INVALID_OPERATION;
									break;
								}
							}

							// Invalid syntax
							code = (ushort)Error.EXP_INVALID_OPERATION;
							break;
						case FuncID.SENSOR_MAX:
							if (this.childrenNode.Length == 1)
							{
								object typeObj;

								code = this.childrenNode[0].Calculate(symbolQueryFunc, out typeObj);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								int type = -1;

								int.TryParse(typeObj.ToString(), out type);
								result = Global.Platform.GetSensorMaxValue(type);
								code = (ushort)Error.NO_ERROR;
								break;
							}

							// Invalid syntax
							code = (ushort)Error.EXP_INVALID_OPERATION;
							break;
						case FuncID.VIBRATE:			// Overload method is not usable, Vibrate matches with native and h5
							if (this.childrenNode.Length == 1)
							{
								object valObj;

								code = this.childrenNode[0].Calculate(symbolQueryFunc, out valObj);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								int val = -1;

								// The duration is clamped to 0..5000: 8000 becomes 5000, -3
								// becomes 0, and text that is not an integer becomes 0.
								int.TryParse(valObj.ToString(), out val);
								if (val < 0)
								{
									val = 0;
								}
								else if (val > 5000)
								{
									val = 5000;
								}

								bool vibrate = Global.Platform.Vibrate(val);
								result = vibrate;
								code = (vibrate ? (ushort)Error.NO_ERROR : (ushort)Error.EXP_INVALID_OPERATION);
								break;
							}
							else
							{
								result = false;
								code = (ushort)Error.EXP_INVALID_OPERATION;
							}
							break;
						default:
							// Existing but undefined
							code = (ushort)Error.EXP_INVALID_OPERATION;
							break;
					}

					return code;
				}

				// Unknown function
				code = (ushort)Error.EXP_INVALID_OPERATION;

				return code;
			}

			// Variable
			if ((ushort)this.type == (ushort)NodeType.VARIABLE)
			{
				// A null from the callback means the name is unknown.
				object val = symbolQueryFunc.Invoke(this.expression);

				if (val != null)
				{
					result = val;
				}
				else
				{
					code = (ushort)Error.EXP_UNKNOWN_VARIABLE;
				}

				return code;
			}

			// Operator
			if (this.type == NodeType.OPERATOR)
			{
				switch (this.opValue)
				{
					case (ushort)Ops.PLUS:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						// '+' adds two doubles or joins two strings; mixing them, as in "a" + 1,
						// is an invalid operand.
						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							numResult = (double)lValue + (double)rValue;
							result = numResult;
							break;
						}
						else if (lValue != null && lValue.GetType() == typeof(string) && rValue != null && rValue.GetType() == typeof(string))
						{
							strResult = (string)lValue + (string)rValue;
							result = strResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.MINUS:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							numResult = (double)lValue - (double)rValue;
							result = numResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.MULTIPLY:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							numResult = (double)lValue * (double)rValue;
							result = numResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.DIVIDE:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							// Exact zero, including -0.0, is reported as division by zero instead
							// of producing an infinity or NaN.
							if ((double)rValue == 0)
							{
								code = (ushort)Error.EXP_DEVIDE_BY_ZERO;
								break;
							}

							numResult = (double)lValue / (double)rValue;
							result = numResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.MOD:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							if ((double)rValue == 0)
							{
								code = (ushort)Error.EXP_DEVIDE_BY_ZERO;
								break;
							}

							numResult = (double)lValue % (double)rValue;
							result = numResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.POSITIVE:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double))
						{
							numResult = (double)lValue;
							result = numResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.NEGATIVE:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double))
						{
							numResult = -(double)lValue;
							result = numResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.GT:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							boolResult = (double)lValue > (double)rValue;
							result = boolResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.LT:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							boolResult = (double)lValue < (double)rValue;
							result = boolResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.GE:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							boolResult = (double)lValue >= (double)rValue;
							result = boolResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.LE:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							boolResult = (double)lValue <= (double)rValue;
							result = boolResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.LOR:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							// Bitwise operators truncate both doubles toward zero to int first, so
							// 5.9 | 2 is 5 | 2 = 7.
							numResult = (int)(double)lValue | (int)(double)rValue;
							result = numResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.LAND:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							numResult = (int)(double)lValue & (int)(double)rValue;
							result = numResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.LXOR:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							numResult = (int)(double)lValue ^ (int)(double)rValue;
							result = numResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.LEFT:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							// C# uses only the low five bits of an int shift count, so 1 << 33
							// gives 2.
							numResult = (int)(double)lValue << (int)(double)rValue;
							result = numResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.RIGHT:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							numResult = (int)(double)lValue >> (int)(double)rValue;
							result = numResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.INVERT:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double))
						{
							// After truncation to int, ~5 gives -6.
							numResult = ~(int)(double)lValue;
							result = numResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.EQUAL:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						// Equality needs two values of the same runtime type, double, bool or
						// string; 1 == "1" is an invalid operand rather than false.
						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							boolResult = (double)lValue == (double)rValue;
							result = boolResult;
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(bool) && rValue != null && rValue.GetType() == typeof(bool))
						{
							boolResult = (bool)lValue == (bool)rValue;
							result = boolResult;
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(string) && rValue != null && rValue.GetType() == typeof(string))
						{
							boolResult = (string)lValue == (string)rValue;
							result = boolResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.NOTEQUAL:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(double) && rValue != null && rValue.GetType() == typeof(double))
						{
							boolResult = (double)lValue != (double)rValue;
							result = boolResult;
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(bool) && rValue != null && rValue.GetType() == typeof(bool))
						{
							boolResult = (bool)lValue != (bool)rValue;
							result = boolResult;
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(string) && rValue != null && rValue.GetType() == typeof(string))
						{
							boolResult = (string)lValue != (string)rValue;
							result = boolResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.OR:
						// Both operands are computed before combining, so a call in the right
						// operand of || or && runs even when the left one already decides the
						// result.
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(bool) && rValue != null && rValue.GetType() == typeof(bool))
						{
							boolResult = (bool)lValue || (bool)rValue;
							result = boolResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.AND:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(bool) && rValue != null && rValue.GetType() == typeof(bool))
						{
							boolResult = (bool)lValue && (bool)rValue;
							result = boolResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.NOT:
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(bool))
						{
							boolResult = !(bool)lValue;
							result = boolResult;
							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					case (ushort)Ops.IF:
						// The condition is child 0 and must be a bool; the ELSE child then has
						// only the chosen branch computed, LeftOnly for true and RightOnly for
						// false, so calls in the other branch do not run.
						code = GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
						if (code != (ushort)Error.NO_ERROR)
						{
							break;
						}

						if (lValue != null && lValue.GetType() == typeof(bool))
						{
							boolResult = (bool)lValue;
							// Without an ELSE right child the case ends with result null and the
							// condition's code.
							if (this.childrenNode.Length != 2 || this.childrenNode[1].opValue != (ushort)Ops.ELSE)
							{
								break;
							}

							if (boolResult == true)
							{
								code = this.childrenNode[1].GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.LeftOnly);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								result = lValue;
							}
							else
							{
								code = this.childrenNode[1].GetLRValue(symbolQueryFunc, out lValue, out rValue, LRFlag.RightOnly);
								if (code != (ushort)Error.NO_ERROR)
								{
									break;
								}

								result = rValue;
							}

							break;
						}

						code = (ushort)Error.EXP_INVALID_OPERAND;
						break;
					default:
						// Assignment and a bare ELSE are not computed here and give
						// EXP_INVALID_OPERATION.
						code = (ushort)Error.EXP_INVALID_OPERATION;
						break;
				}

				return code;
			}

			// Number
			if (type == NodeType.INT || type == NodeType.FLOAT)
			{
				// Convert to double
				if (double.TryParse(this.expression, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				{
					// INT and FLOAT literals both become a boxed double, the only numeric type the
					// cases above accept.
					result = d;
				}
				else
				{
					code = (ushort)Error.EXP_INVALID_NUMBER;
				}
			}
			else if (type == NodeType.TRUE || type == NodeType.FALSE)
			{
				// Convert to bool
				string boolStr = this.expression.ToUpper();

				// bool.TryParse takes "True" and "False" in any case; YES/ON and NO/OFF are
				// checked next.
				if (bool.TryParse(this.expression, out boolResult))
				{
					result = boolResult;
				}
				else if (boolStr == YES || boolStr == ON)
				{
					result = true;
				}
				else if (boolStr == NO || boolStr == OFF)
				{
					result = false;
				}
				else
				{
					code = (ushort)Error.EXP_INVALID_BOOL;
				}
			}
			else if (type == NodeType.STRING)
			{
				// Always correct
				result = this.expression;
			}
			else if (type == NodeType.NAMED)
			{
				// Only these three constant names have values here.
				if (expression == STR_PI)
				{
					result = Math.PI;
				}
				else if (expression == STR_E)
				{
					result = Math.E;
				}
				else if (expression == STR_EMPTY)
				{
					result = string.Empty;
				}
				else
				{
					code = (ushort)Error.EXP_INVALID_OPERATION;
				}
			}
			else
			{
				code = (ushort)Error.EXP_INVALID_OPERATION;
			}

			return code;
		}
		#endregion Calculation

		#region Validate

		/// <summary>
		/// Validates the node tree against the variable types.
		/// </summary>
		/// <returns>
		/// The error code.
		/// </returns>
		protected uint Validate(Func<string, VariableTypes> varQueryFunc, out VariableTypes rtnVal)
		{
			uint code;

			rtnVal = VariableTypes.Invalid;

			// Function
			if (this.type == NodeType.FUNCTION)
			{
				// A call without children was parsed with an empty argument list; it passes only
				// when the definition takes no parameters.
				if (this.childrenNode == null)
				{
					if (funcDict[this.expression].paramCount != 0)
					{
						return (uint)Error.EXP_SYNTAX_FUNCTION | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
					}
				}
				else
				{
					if (this.childrenNode.Length != funcDict[this.expression].paramCount)
					{
						return (uint)Error.EXP_SYNTAX_FUNCTION | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
					}

					for (int i = 0; i < this.childrenNode.Length; i++)
					{
						// Arguments are validated one by one, and only their count is compared
						// with the definition; their types are not matched against the overload
						// parameters.
						code = this.childrenNode[i].Validate(varQueryFunc, out rtnVal);
						if (code != (ushort)Error.NO_ERROR)
						{
							return code;
						}
					}
				}

				// The call's type comes from Evaluate; an unrecognized ReturnType in the
				// definitions file gives Invalid, reported as a bad return type.
				rtnVal = this.Evaluate(varQueryFunc);
				if (rtnVal == VariableTypes.Invalid)
				{
					return (uint)Error.EXP_FUNCTION_RETURN_TYPE | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
				}

				return (ushort)Error.NO_ERROR;
			}

			// Variable
			if ((ushort)this.type == (ushort)NodeType.VARIABLE)
			{
				// An unknown variable is reported as a bad symbol at its position.
				rtnVal = varQueryFunc.Invoke(this.expression);
				if (rtnVal == VariableTypes.Invalid)
				{
					return (uint)Error.EXP_SYNTAX_SYMBOL | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
				}

				return (ushort)Error.NO_ERROR;
			}

			// Constants
			if (this.type != NodeType.OPERATOR)
			{
				// Literals and named constants are not checked here; their type is passed up for
				// the parent's Require test.
				rtnVal = this.Evaluate(varQueryFunc);
				return (ushort)Error.NO_ERROR;
			}

			// IF?ELSE
			if (this.opValue == (ushort)Ops.IF)
			{
				if (this.childrenNode == null || this.childrenNode.Length == 0)
				{
					return (uint)Error.EXP_SYNTAX_COLON | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
				}

				// The conditional must have a condition and an ELSE child; the ELSE node is then
				// validated as an ordinary binary operator whose two branches give rtnVal.
				if (this.childrenNode.Length != 2 || this.childrenNode[1].opValue != (ushort)Ops.ELSE)
				{
					return (uint)Error.EXP_SYNTAX_CONDITIONAL | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
				}

				code = this.childrenNode[0].Validate(varQueryFunc, out rtnVal);
				if (code != (ushort)Error.NO_ERROR)
				{
					return code;
				}

				// The condition must be exactly Bool; "1 ? a : b" fails with
				// EXP_CONDITION_NOT_BOOL.
				if (this.childrenNode[0].Evaluate(varQueryFunc) != VariableTypes.Bool)
				{
					return (uint)Error.EXP_CONDITION_NOT_BOOL | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
				}

				code = this.childrenNode[1].Validate(varQueryFunc, out rtnVal);
				if (code != (ushort)Error.NO_ERROR)
				{
					return code;
				}

				return (ushort)Error.NO_ERROR;
			}

			// Operators
			switch ((OpCount)operators[this.opValue].OpCount)
			{
				case OpCount.UNARY:
					if (this.childrenNode == null || this.childrenNode.Length == 0)
					{
						return (uint)Error.EXP_SYNTAX_OPERATOR_OPERAND | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
					}

					code = this.childrenNode[0].Validate(varQueryFunc, out rtnVal);
					if (code != (ushort)Error.NO_ERROR)
					{
						return code;
					}

					// The operand's type must share a bit with the operator's Require mask.
					if ((operators[this.opValue].Require & (uint)rtnVal) == 0)
					{
						return (uint)Error.EXP_TYPE_MISMATCH | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
					}

					// Evaluate then gives the operator's result type; Invalid is reported as a
					// mismatch.
					rtnVal = this.Evaluate(varQueryFunc);
					if (rtnVal == VariableTypes.Invalid)
					{
						return (uint)Error.EXP_TYPE_MISMATCH | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
					}

					break;
				case OpCount.BINARY:
					if (this.childrenNode == null || this.childrenNode.Length == 0)
					{
						return (uint)Error.EXP_SYNTAX_OPERATOR_OPERANDS | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
					}

					if (this.childrenNode.Length != 2)
					{
						return (uint)Error.EXP_SYNTAX_OPERATOR_OPERAND | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
					}

					// Repeats Parse's assignment check; trees built by FromXml never went through
					// Parse.
					if (this.opValue == (ushort)Ops.ASSIGN && (ushort)this.childrenNode[0].type != (ushort)NodeType.VARIABLE)
					{
						return (uint)Error.EXP_ASSIGN_NEED_VARIABLE | (ushort)this.childrenNode[0].startPos | ((uint)ProcessStage.VALIDATE << 31);
					}

					code = this.childrenNode[0].Validate(varQueryFunc, out rtnVal);
					if (code != (ushort)Error.NO_ERROR)
					{
						return code;
					}

					// The left operand's type is tested before the right operand is validated, so
					// a left mismatch is reported first.
					if ((operators[this.opValue].Require & (uint)rtnVal) == 0)
					{
						return (uint)Error.EXP_TYPE_MISMATCH | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
					}

					code = this.childrenNode[1].Validate(varQueryFunc, out rtnVal);
					if (code != (ushort)Error.NO_ERROR)
					{
						return code;
					}

					if ((operators[this.opValue].Require & (uint)rtnVal) == 0)
					{
						return (uint)Error.EXP_TYPE_MISMATCH | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
					}

					// Operand types Evaluate cannot combine, such as Bool with Int32 for the two
					// branches of ':', give a mismatch here at the latest.
					rtnVal = this.Evaluate(varQueryFunc);
					if (rtnVal == VariableTypes.Invalid)
					{
						return (uint)Error.EXP_TYPE_MISMATCH | (ushort)this.startPos | ((uint)ProcessStage.VALIDATE << 31);
					}

					break;
				default:
					break;
			}

			return (ushort)Error.NO_ERROR;
		}

		#endregion

		#region Public Functions

		/// <summary>
		/// Lists variable names in postfix order, duplicates included: "a + a * b" gives a, a, b.
		/// </summary>
		public List<string> GetVariableList()
		{
			List<string> list = new List<string>();
			List<ExpressionNode> nodes = new List<ExpressionNode>();

			TraverseRPNNode(nodes, this);
			foreach (ExpressionNode node in nodes)
			{
				if ((ushort)node.type != (ushort)NodeType.VARIABLE)
				{
					continue;
				}

				list.Add(node.expression);
			}

			return list;
		}

		/// <summary>
		/// Transform and Serialize binary tree into a RPN queue
		/// </summary>
		/// <param name="node">
		/// Binary-tree representation.
		/// </param>
		/// <returns>
		/// RPN queue as an array.
		/// </returns>
		public static ExpressionNode[] ToRPNArray(ExpressionNode node)
		{
			// The list holds clones without children, so the source tree is left intact.
			List<ExpressionNode> list = new List<ExpressionNode>();

			TraverseRPNNode(list, node);
			return list.ToArray();
		}

		/// <summary>
		/// Construct a binary tree from a RPN queue
		/// </summary>
		/// <param name="nodes">
		/// Array that contains RPN queue.
		/// </param>
		/// <returns>
		/// The original binary tree.
		/// </returns>
		public static ExpressionNode ConstructFromRPNArray(ExpressionNode[] nodes)
		{
			// Rebuilds a tree from TraverseRPNNode order with a stack, wiring the array's own
			// nodes as parents, so their childrenNode fields are overwritten. Any node whose type
			// is not OPERATOR is pushed as a value without taking children. For c, ?, a, b, : the
			// '?' takes c and waits on the stack, ':' takes a and b, then pops the '?' beneath and
			// becomes its second child.
			Stack<ExpressionNode> valStack = new Stack<ExpressionNode>();

			for (int i = 0; i < nodes.Length; i++)
			{
				if (nodes[i].type != NodeType.OPERATOR)
				{
					// Simply push
					valStack.Push(nodes[i]);
				}
				else if (nodes[i].opValue == (ushort)Ops.IF)
				{
					// Stack.Pop on an empty stack throws InvalidOperationException, so a leading
					// '?' throws rather than returning null.
					nodes[i].childrenNode = new ExpressionNode[2];
					nodes[i].childrenNode[0] = valStack.Pop();
					valStack.Push(nodes[i]);
				}
				else if (nodes[i].opValue == (ushort)Ops.ELSE)
				{
					// ELSE needs both branches on the stack; fewer returns null.
					if (valStack.Count > 1)
					{
						nodes[i].childrenNode = new ExpressionNode[2];
						nodes[i].childrenNode[1] = valStack.Pop();
						nodes[i].childrenNode[0] = valStack.Pop();
					}
					else
					{
						// error
						return null;
					}

					// The node below the two branches is taken as the waiting '?'; if the stack is
					// empty at this point Pop throws.
					ExpressionNode optrNode = valStack.Pop();

					optrNode.childrenNode[1] = nodes[i];
					valStack.Push(optrNode);
				}
				else
				{
					// operator
					OpCount opCnt = (OpCount)operators[nodes[i].opValue].OpCount;

					switch (opCnt)
					{
						case OpCount.UNARY:
							// A unary operator takes the single value on top.
							if (valStack.Count > 0)
							{
								nodes[i].childrenNode = new ExpressionNode[1];
								nodes[i].childrenNode[0] = valStack.Pop();
							}
							else
							{
								// error
								return null;
							}

							break;
						case OpCount.BINARY:
							if (valStack.Count > 1)
							{
								nodes[i].childrenNode = new ExpressionNode[2];
								// The right operand is popped first because it was pushed last.
								nodes[i].childrenNode[1] = valStack.Pop();
								nodes[i].childrenNode[0] = valStack.Pop();
							}
							else
							{
								// error
								return null;
							}

							break;
						default:
							break;
					}

					// push my self
					valStack.Push(nodes[i]);
				}
			}

			// Leftover values, such as two operands with no operator between them, or an empty
			// stack, give null.
			if (valStack.Count != 1)
			{
				// error
				return null;
			}

			return valStack.Pop();
		}

		#endregion

		#region XML Serialization

		/// <summary>
		/// Writes one Node element with the node's text and a Type attribute; unary operators,
		/// including '?', also get Unary="Yes" so LoadFromXml can tell a sign from binary '+' or
		/// '-'. Kinds without a name here, such as HEX or UNKNOWN, get no Type attribute, and
		/// startPos is not written.
		/// </summary>
		private void AddToXml(XElement root)
		{
			XElement elem = new XElement("Node", this.expression);
			string type = string.Empty;

			switch (this.type)
			{
				case NodeType.VARIABLE:
					type = STR_VARIABLE;
					break;
				case NodeType.OPERATOR:
					type = STR_OPERATOR;
					break;
				case NodeType.FUNCTION:
					type = STR_FUNCTION;
					break;
				case NodeType.STRING:
					type = STR_STRING;
					break;
				case NodeType.INT:
					type = STR_INT;
					break;
				case NodeType.FLOAT:
					type = STR_FLOAT;
					break;
				case NodeType.TRUE:
				case NodeType.FALSE:
					type = STR_BOOLEAN;
					break;
				case NodeType.NAMED:
					type = STR_CONSTANT;
					break;
			}

			if (!string.IsNullOrEmpty(type))
			{
				elem.Add(new XAttribute("Type", type));
				if (this.type == NodeType.OPERATOR && ExpressionNode.operators[this.opValue].OpCount == (ushort)OpCount.UNARY)
				{
					elem.Add(new XAttribute("Unary", "Yes"));
				}
			}

			root.Add(elem);
		}

		/// <summary>
		/// Serializes the tree as a flat Expression element of Node children in postfix order, the
		/// form FromXml reads back.
		/// </summary>
		public static void ToXml(ExpressionNode eRoot, out XElement xRoot)
		{
			ExpressionNode[] nodes = ExpressionNode.ToRPNArray(eRoot);

			xRoot = new XElement("Expression");
			foreach (ExpressionNode node in nodes)
			{
				node.AddToXml(xRoot);
			}
		}

		/// <summary>
		/// Restores one node from a Node element; type stays UNKNOWN when the Type attribute is
		/// missing or unrecognized, and opValue stays UNKNOWN unless an operator symbol matches.
		/// </summary>
		private void LoadFromXml(XPathNavigator xNode)
		{
			this.opValue = (ushort)Ops.UNKNOWN;
			this.expression = xNode.Value;

			string type = xNode.GetAttribute("Type", string.Empty);

			switch (type)
			{
				case STR_VARIABLE:
					this.type = NodeType.VARIABLE;
					break;
				case STR_FUNCTION:
					this.type = NodeType.FUNCTION;
					break;
				case STR_STRING:
					this.type = NodeType.STRING;
					break;
				case STR_INT:
					this.type = NodeType.INT;
					break;
				case STR_FLOAT:
					this.type = NodeType.FLOAT;
					break;
				case STR_CONSTANT:
					this.type = NodeType.NAMED;
					break;
				case STR_BOOLEAN:
					// The stored text picks the kind: TRUE, YES or ON in any case gives TRUE, and
					// anything else FALSE.
					type = this.expression.ToUpper();
					if (type == TRUE || type == YES || type == ON)
					{
						this.type = NodeType.TRUE;
					}
					else
					{
						this.type = NodeType.FALSE;
					}
					break;
				case STR_OPERATOR:
					this.type = NodeType.OPERATOR;

					if (!string.IsNullOrEmpty(this.expression))
					{
						// Arity from the Unary attribute separates NEGATIVE from MINUS and
						// POSITIVE from PLUS, which share their text.
						ushort opCnt = xNode.GetAttribute("Unary", string.Empty) == "Yes" ? (ushort)OpCount.UNARY : (ushort)OpCount.BINARY;

						foreach (OpClass t in opSet)
						{
							if (t.OpText == this.expression)
							{
								if (operators[t.Index].OpCount == opCnt)
								{
									this.opValue = t.Index;
									break;
								}
							}
						}
					}

					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Loads nodes in document order, which must be the postfix order ToXml wrote, then
		/// rebuilds the tree; eRoot is null when ConstructFromRPNArray rejects the sequence.
		/// </summary>
		public static void FromXml(XPathNodeIterator xNodes, out ExpressionNode eRoot)
		{
			List<ExpressionNode> nodes = new List<ExpressionNode>();

			foreach (XPathNavigator xNode in xNodes)
			{
				ExpressionNode node = new ExpressionNode(string.Empty);

				node.LoadFromXml(xNode);
				nodes.Add(node);
			}

			eRoot = ConstructFromRPNArray(nodes.ToArray());
		}

		#endregion
	}
}
