/*
 * Runs ProjectConverter.ConvertProject on a tiny project in a fresh temporary folder and checks
 * what lands in its destination. Each test writes project.xml, tables.xml and one panel under src
 * with a chosen version. It then converts src into dst while capturing Console.Out, and reads back
 * the panel or project XML. Dispose deletes the whole folder.
 */
using System;
using System.IO;
using System.Xml;
using ProjectConvert;
using Xunit;

namespace HMI.Tests
{
	// The converter changes the process's current folder and writes to Console.Out, so its tests run alone.
	[CollectionDefinition("ProjectConvert", DisableParallelization = true)]
	public class ProjectConvertCollection { }

	[Collection("ProjectConvert")]
	public class ProjectConvertTests : IDisposable
	{
		/// <summary>
		/// One rectangle whose touch-up events hold an Add with a $Var operand, an Add with the
		/// constant 5, and a keyboard edit of Count; the version-1 test checks how each of the
		/// three is rewritten.
		/// </summary>
		const string Panel = "<Panel><Array name=\"Contents\"><Rectangle name=\"Button\"><Array name=\"Events\"><Array name=\"OnTouchUp\">" +
			"<AddAction name=\"Add\"><Int name=\"Result\">@Var:Count</Int><Int name=\"Operand\">$Var:Step</Int></AddAction>" +
			"<AddAction name=\"Add5\"><Int name=\"Result\">@Var:Count</Int><Int name=\"Operand\">5</Int></AddAction>" +
			"<EditValueWithKeyboardAction name=\"Edit\"><Int name=\"Value\">@Var:Count</Int></EditValueWithKeyboardAction>" +
			"</Array></Array></Rectangle></Array></Panel>";

		/// <summary>
		/// A new Guid for each test instance keeps each test's src and dst apart from every other
		/// run.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "conv-" + Guid.NewGuid().ToString("N"));
		string Src => Path.Combine(dir, "src");
		string Dst => Path.Combine(dir, "dst");

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		void WriteProject(int version)
		{
			Directory.CreateDirectory(Path.Combine(Src, "panels"));
			// FirstPanel names panel1, the panel written just below.
			File.WriteAllText(Path.Combine(Src, "project.xml"), $"<Project Version=\"{version}\"><String name=\"FirstPanel\">panel1</String></Project>");
			File.WriteAllText(Path.Combine(Src, "tables.xml"), "<Tables></Tables>");
			File.WriteAllText(Path.Combine(Src, "panels", "panel1.xml"), Panel);
		}

		string Convert()
		{
			TextWriter old = Console.Out;
			var output = new StringWriter();
			// The finally restores the real Console.Out even when the converter throws, so later
			// output does not end up in this writer.
			Console.SetOut(output);
			try
			{
				// The arguments are the source folder, then the destination folder.
				ProjectConverter.ConvertProject(new[] { Src, Dst });
			}
			finally
			{
				Console.SetOut(old);
			}
			return output.ToString();
		}

		XmlDocument Load(string folder)
		{
			var doc = new XmlDocument();
			doc.Load(Path.Combine(folder, "panels", "panel1.xml"));
			return doc;
		}

		[Fact]
		public void ConvertsVersion1Project()
		{
			WriteProject(1);
			Convert();

			XmlDocument doc = Load(Dst);
			XmlNode edit = doc.SelectSingleNode("//EditValueWithKeyboardAction");
			// From version 1, the keyboard edit gains digit and grouping members bound to the
			// part's format, a $Var operand becomes an @Exp expression, and a constant operand
			// stays as it was.
			Assert.Equal("@Part:Format.DecimalDigits", edit.SelectSingleNode("Int[@name='DecimalDigits']").InnerText);
			Assert.Equal("@Part:Format.DigitGrouping", edit.SelectSingleNode("Bool[@name='EnableDigitGrouping']").InnerText);
			Assert.Equal("@Exp:@Var:Step", doc.SelectSingleNode("//AddAction[@name='Add']/Int[@name='Operand']").InnerText);
			Assert.Equal("5", doc.SelectSingleNode("//AddAction[@name='Add5']/Int[@name='Operand']").InnerText);
			Assert.True(File.Exists(Path.Combine(Dst, "tables.xml")));

			// The copied project file carries the current version, as its converted panels do
			var project = new XmlDocument();
			project.Load(Path.Combine(Dst, "project.xml"));
			Assert.Equal(ProjectConverter.CURRENT_VERSION.ToString(), project.DocumentElement.GetAttribute("Version"));
			Assert.Equal("panel1", project.SelectSingleNode("//String[@name='FirstPanel']").InnerText);
		}

		[Fact]
		public void LeavesCurrentProjectPanelsAsTheyWere()
		{
			WriteProject(ProjectConverter.CURRENT_VERSION);
			Convert();

			Assert.Equal(Load(Src).OuterXml, Load(Dst).OuterXml);
		}

		[Fact]
		public void PrintsNGForNewerVersionOrMissingProject()
		{
			WriteProject(ProjectConverter.CURRENT_VERSION + 1);
			// A version above the current one is refused: the converter prints NG and creates no
			// destination.
			Assert.Equal("NG", Convert().Trim());
			Assert.False(Directory.Exists(Dst));

			// The same source without its project file is refused in the same way.
			File.Delete(Path.Combine(Src, "project.xml"));
			Assert.Equal("NG", Convert().Trim());
			Assert.False(Directory.Exists(Dst));
		}
	}
}
