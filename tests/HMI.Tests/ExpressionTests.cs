/*
 * Checks the expression engine: text is wrapped in an "@Exp:" Expression and read as a double,
 * string or bool, with variables and tables put on a fresh empty project. The constructor installs
 * that project on the static Global before every test, and AddVariable registers variables there
 * for @Var references. Two tests go below Expression, to ExpressionRoot and to CoreObjectFactory's
 * member parsing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Android.Content;
using HMI.Core;
using HMI.Expressions;
using HMI.Projects;
using HMI.Utils;
using HMI.Utils.Tables;
using HMI.Variables;
using HMIEngine.Expression;
using Xunit;

namespace HMI.Tests
{
	/// <summary>
	/// @Exp: values computed by Expression through the engine (ExpressionRoot / ExpressionNode),
	/// against a project whose variables and tables the tests set up.
	/// </summary>
	[Collection("Global")]
	public class ExpressionTests
	{
		/// <summary>
		/// xUnit makes a class instance per test, so variables registered by one test never carry
		/// over to the next.
		/// </summary>
		private readonly Project project;

		public ExpressionTests()
		{
			// The Context is made once and kept, while Platform and Project are replaced every
			// time.
			if (Global.Context == null)
			{
				Global.Context = new Context();
			}

			Global.Platform = new Platform();
			// No project.xml there: an empty project to hold the variables and tables
			project = new Project(Path.Combine(Path.GetTempPath(), "hmi-expr-none", "project.xml"));
			Global.Project = project;
		}

		/// <summary>
		/// Registers a bare "Variable" struct holding only DataType; tests set the returned
		/// variable's Value.
		/// </summary>
		private Variable AddVariable(string name, string dataType)
		{
			CoreStruct s = new CoreStruct(name, "Variable");

			s.AddMember(new CoreValueString("DataType", dataType));
			Variable variable = new Variable(s);
			project.RegisterVariable(name, variable);
			return variable;
		}

		private static Expression Exp(string text)
		{
			return new Expression("@Exp:" + text, "Double", null);
		}

		/// <summary>
		/// "(1 + 2) * 3 - 10 / 4" is 9 - 2.5, so division is not integer division; "1 &lt; 2
		/// &amp;&amp; !false ? 10 : 20" gives 10, so ?: binds looser than &amp;&amp; and &lt;.
		/// </summary>
		[Theory]
		[InlineData("1 + 2 * 3", 7)]
		[InlineData("(1 + 2) * 3 - 10 / 4", 6.5)]
		[InlineData("7 % 4", 3)]
		[InlineData("-2*-3", 6)]
		[InlineData("sqrt(16) + Math.abs(-2)", 6)]
		[InlineData("pow(2, 10)", 1024)]
		[InlineData("Math.max(floor(2.7), 1)", 2)]
		[InlineData("round(Math.PI * 100) / 100", 3.14)]
		[InlineData("1 < 2 && !false ? 10 : 20", 10)]
		[InlineData("2 == 3 ? 10 : 20", 20)]
		[InlineData("- -2", 2)]
		[InlineData("!!true ? 10 : 20", 10)]
		public void ComputesArithmeticFunctionsAndConditionals(string text, double expected)
		{
			Expression e = Exp(text);

			Assert.False(e.IsUnreliable);
			Assert.Equal(expected, e.ValueAsDouble(), 9);
		}

		[Fact]
		public void ParenthesisedFirstArgumentSplitsArguments()
		{
			// With A = 3 and B = 5, max((3+1)*2, 5) is 8 and min(5, 8) is 5, so a bracketed first
			// argument still ends at its comma.
			AddVariable("A", "REAL").Value.SetFloatValue(3);
			AddVariable("B", "REAL").Value.SetFloatValue(5);

			Assert.Equal(8, Exp("max((@Var:A+1)*2, @Var:B)").ValueAsDouble());
			Assert.Equal(5, Exp("min(@Var:B, (@Var:A+1)*2)").ValueAsDouble());
		}

		[Theory]
		[InlineData("max((@Var:A+1), 2)", 8)]
		[InlineData("max(@Var:A, (2))", 7)]
		[InlineData("(@Var:A + 1)", 8)]
		[InlineData("-2 * -3", 6)]
		[InlineData("@Var:A * -1", -7)]
		[InlineData("@Var:A - -1", 8)]
		public void BracketedOperandsAndSignsAfterABlank(string text, double expected)
		{
			// With A = 7, "7 - -1" is 8 and "7 * -1" is -7: a minus after a blank or an operator
			// is read as a sign.
			AddVariable("A", "INT").Value.SetIntValue(7);

			Assert.Equal(expected, Exp(text).ValueAsDouble());
		}

		[Fact]
		public void StringLiteralsKeepEscapesAndOperatorCharacters()
		{
			Assert.Equal("say \"hi\"\nnow", Exp("\"say \\\"hi\\\"\\nnow\"").ValueAsString());
			// The colon and question mark inside the literals are text, not the conditional
			// operator.
			Assert.Equal("a:b ? c", Exp("\"a:b\" + \" ? c\"").ValueAsString());
			Assert.True(Exp("\"x\" == \"x\" ? true : false").ValueAsBool());
			Assert.Equal("ok", Exp("String.Empty + \"ok\"").ValueAsString());
		}

		[Fact]
		public void NumbersParseTheSameInAnyCulture()
		{
			// de-DE uses a comma as decimal separator, so a culture-bound parse would misread
			// "1.5"; the culture is restored in finally.
			CultureInfo saved = CultureInfo.CurrentCulture;

			try
			{
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				Assert.Equal(3, Exp("1.5 * 2").ValueAsDouble());
				Assert.Equal(1001.25, Exp("1000.25 + 1").ValueAsDouble());
			}
			finally
			{
				CultureInfo.CurrentCulture = saved;
			}
		}

		/// <summary>
		/// Cases: a dangling operator, an unclosed string, too few or empty arguments, empty text,
		/// ?: without its colon, and two bare names.
		/// </summary>
		[Theory]
		[InlineData("1 +")]
		[InlineData("\"unclosed")]
		[InlineData("max(1)")]
		[InlineData("max(1, )")]
		[InlineData("")]
		[InlineData("@Var:A ? 1")]
		[InlineData("abc def")]
		public void SyntaxErrorLeavesTheValueUnreliable(string text)
		{
			Expression e = Exp(text);

			Assert.True(e.IsUnreliable);
			Assert.Null(e.EvaluateExpression());
			Assert.Equal(string.Empty, e.ValueAsString());
		}

		[Fact]
		public void UnresolvedReferenceReadsAsEmptyText()
		{
			// Nope is never registered, so the text reads empty and equals no string "1".
			Expression e = Exp("@Var:Nope * 2");

			Assert.Equal(string.Empty, e.ValueAsString());
			Assert.False(e.IsEqualTo(new CoreValueString("S", "1")));
		}

		[Fact]
		public void RandomIsAFractionAndAWideStringMixesWithNothing()
		{
			double r = Exp("random()").ValueAsDouble();
			// Parse must come before Evaluate, which gets each name's type from the function: with
			// w a WString, "w + 1" is Invalid.
			ExpressionRoot root = new ExpressionRoot("w + 1");

			Assert.True(r >= 0 && r < 1, r.ToString());
			root.Parse();
			Assert.Equal(VariableTypes.Invalid, root.Evaluate(name => VariableTypes.WString));
		}

		[Fact]
		public void FollowsVariablesWhenTheyChange()
		{
			Variable temp = AddVariable("Temp", "REAL");
			Variable pump = AddVariable("Pump", "BOOL");
			temp.Value.SetFloatValue(12.5f);

			// Both are made before the values change: 25 then 40, and the pick moves from 0 to
			// Temp once Pump is true.
			Expression twice = Exp("@Var:Temp * 2");
			Expression chosen = Exp("@Var:Pump ? @Var:Temp : 0");

			Assert.Equal(25, twice.ValueAsDouble());
			Assert.Equal("0", chosen.ValueAsString());

			temp.Value.SetFloatValue(20);
			pump.Value.SetBoolValue(true);

			Assert.Equal(40, twice.ValueAsDouble());
			Assert.Equal("20", chosen.ValueAsString());
		}

		[Fact]
		public void DuplicateKeepsTheWholeExpression()
		{
			AddVariable("Level", "INT").Value.SetIntValue(7);
			Expression e = Exp("@Var:Level + 100");

			// Duplicate returns a base type, hence the cast; the copy still evaluates 7 + 100 =
			// 107.
			Expression copy = (Expression)e.Duplicate();

			Assert.Equal(e.ExpressionString, copy.ExpressionString);
			Assert.Equal(107, copy.ValueAsDouble());
		}

		[Fact]
		public void LooksUpTables()
		{
			string path = Path.Combine(Path.GetTempPath(), "hmi-expr-tables-" + Guid.NewGuid().ToString("N") + ".xml");

			// Key 1 has two rows and key 2 has one; only the first row has a Color column.
			File.WriteAllText(path, "<Tables><Table name=\"Msg\">"
				+ "<Row key=\"1\"><Column name=\"Text\">Pump on</Column><Column name=\"Color\">Green</Column></Row>"
				+ "<Row key=\"1\"><Column name=\"Text\">Pump running</Column></Row>"
				+ "<Row key=\"2\"><Column name=\"Text\">Pump off</Column></Row></Table></Tables>");
			project.Tables = new Tables(path);
			Variable code = AddVariable("Code", "INT");
			code.Value.SetIntValue(1);

			// Arguments are table, key, index among that key's rows, and column; an INT variable
			// and the string "2" both match keys, while a missing column or table gives null.
			Assert.Equal("Pump on", Exp("Table.Lookup(\"Msg\", @Var:Code, 0, \"Text\")").ValueAsString());
			Assert.Equal("Pump running", Exp("Table.Lookup(\"Msg\", @Var:Code, 1, \"Text\")").ValueAsString());
			Assert.Equal("Pump off", Exp("Table.Lookup(\"Msg\", \"2\", 0, \"Text\")").ValueAsString());
			Assert.Null(Exp("Table.Lookup(\"Msg\", \"2\", 0, \"Color\")").EvaluateExpression());
			Assert.Null(Exp("Table.Lookup(\"None\", \"1\", 0, \"Text\")").EvaluateExpression());
			File.Delete(path);
		}

		[Fact]
		public void ExpandsDynamicText()
		{
			AddVariable("Temp", "REAL").Value.SetFloatValue(12.5f);
			AddVariable("Count", "INT").Value.SetIntValue(1234);
			AddVariable("Name", "STRING").Value.SetStringValue("Tank A");

			// Count 1234 under 5.2 shows 12.34, its two decimals taken from the integer; the
			// unknown Nope shows "??".
			string text = Exp("DynamicText.Expand(\"<var:Temp,5.1>|<var:Count,5.2>|<var:Count>|<var:Name>|<var:Nope>\")").ValueAsString();

			Assert.Equal(12.5.ToString("####.0") + "|" + 12.34m.ToString("###.0#") + "|1234|Tank A|??", text);
			// An empty or short tag, or a format without its digits, is no tag: the rest of the text still shows
			Assert.Equal("a??b??c1234", Exp("DynamicText.Expand(\"a<>b<va>c<var:Count,N.2>\")").ValueAsString());
		}

		[Theory]
		[InlineData("TTS.Init()", "")]
		[InlineData("TTS.Speak(\"Pump on\")", "TextToSpeech: speak \"Pump on\"")]
		[InlineData("TTS.SetRate(1.5)", "TextToSpeech: rate 1.5")]
		[InlineData("TTS.SetPitch(0.8)", "TextToSpeech: pitch 0.8")]
		[InlineData("Sensor.Init(1)", "SensorManager: listen Accelerometer")]
		[InlineData("Sound.Stop()", "MediaPlayer: stop")]
		[InlineData("Vibrate(100)", "Vibrator: vibrate 100 ms")]
		public void PlatformFunctionsReachThePlatform(string text, string logLine)
		{
			// Each gives the platform call's own bool result, and the device prints what it was asked
			TextWriter console = Console.Out;
			// Restored in finally so a failure cannot leave the console captured; TTS.Init expects
			// "", which any log contains, so only its bool result counts.
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			try {
				Assert.IsType<bool>(Exp(text).EvaluateExpression());
			} finally {
				Console.SetOut(console);
			}
			Assert.Contains(logLine, log.ToString());
		}

		[Fact]
		public void PanelReferenceResolvesAMemberDefinedFurtherDown()
		{
			CoreStruct panel = new CoreStruct("Main", "Panel");
			XmlTextReader reader = new XmlTextReader(new StringReader("<Panel><Float name=\"A\">@Panel:B</Float><Float name=\"B\">4.5</Float></Panel>"));

			// MoveToContent stops on <Panel> and Read moves to its first child, where
			// ParseObjectMembers starts; A there refers to B, which is parsed after it.
			reader.WhitespaceHandling = WhitespaceHandling.None;
			reader.MoveToContent();
			reader.Read();
			// Static, so it is set only around the parse and cleared in finally.
			CoreObjectFactory.panelBeingParsed = panel;
			try
			{
				CoreObjectFactory.ParseObjectMembers(reader, panel);
			}
			finally
			{
				CoreObjectFactory.panelBeingParsed = null;
			}

			Assert.Equal(4.5, ((CoreValue)panel.GetMember("A")).ValueAsDouble());
		}
	}
}
