/*
 * Builds small projects as XML text, writes them to a project cache folder and opens them in one
 * of two ways. Open repeats the project and panel start-up steps directly, while OpenInApp goes
 * through TestApp with a screen that can be tapped. The test class is the project listener and
 * records each panel name it is asked to show, under a lock because the tests read that list while
 * actions run. Dispose hides the panel, quits the screen and stops periodic actions and
 * animations, so nothing keeps running into the next test in the Global collection, which xUnit
 * does not run in parallel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using Device;
using HMI.Actions;
using HMI.Core;
using HMI.Projects;
using HMI.Utils;
using HMI.Views;
using RemoteDevice;
using Xunit;

namespace HMI.Tests
{
	/// <summary>
	/// Triggers, animations, periodic and conditional events of a project opened the way
	/// HMIActivity opens one: project.xml and panels/*.xml in the project cache folder.
	/// </summary>
	[Collection("Global")]
	public class EventsTests : IProjectListener, IDisposable
	{
		/// <summary>
		/// Screen size members placed at the start of every project.xml that Open writes.
		/// </summary>
		const string Head = "<Int name=\"ScreenWidth\">800</Int><Int name=\"ScreenHeight\">600</Int>";

		Project project;
		PanelView panel;
		Screen screen;
		readonly List<string> shownPanels = new List<string>();

		public void OnShowPanel(string panelName, Transition transition, EaseType easeType)
		{
			lock (shownPanels) shownPanels.Add(panelName);
		}

		public void OnNotification(string notification) { }

		/// <summary>
		/// The variable gets only a DataType and no Device member.
		/// </summary>
		static string Var(string name, string dataType)
		{
			return "<Variable name=\"" + name + "\"><String name=\"DataType\">" + dataType + "</String></Variable>";
		}

		/// <summary>
		/// The Result is bound to the named variable, so tests count the action's runs by reading
		/// that variable.
		/// </summary>
		static string Inc(string variable)
		{
			return "<IncrementAction name=\"Inc\"><Int name=\"Result\">@Var:" + variable + "</Int></IncrementAction>";
		}

		/// <summary>
		/// Opens the project as HMIActivity.OpenProject does and shows the panel main1 if given.
		/// </summary>
		void Open(string projectBody, string panelBody = null)
		{
			TestApp.Start();
			// A new uuid per call gives each test its own folder under events-tests, so files
			// written by an earlier test are never read.
			string uuid = Guid.NewGuid().ToString("N");
			string folder = Util.GetProjectFolder("events-tests", uuid, "1");
			Directory.CreateDirectory(folder + "/panels");
			File.WriteAllText(folder + "/project.xml", "<Project>" + Head + projectBody + "</Project>");
			if (panelBody != null)
				File.WriteAllText(folder + "/panels/main1.xml", "<Panel>" + panelBody + "</Panel>");

			// As in a new process: project.xml's references do not resolve against an earlier test's project
			Global.Project = null;
			project = new Project("events-tests", uuid, "1");
			Global.Project = project;
			project.ScanPanels();
			ViewFactory.CreateProjectViews();
			project.AddProjectListener(this);
			project.EstablishPeriodicEventVariableLinks();
			project.EstablishConditionalEventVariableLinks();
			project.StartPeriodicActions();

			if (panelBody != null)
			{
				// BeforeShow starts the panel's triggers and events. The periodic test shows they
				// run only between BeforeShow and BeforeHide.
				panel = ViewFactory.CreateViewForPanel(project.LoadPanel("main1"));
				project.SetCurrentPanel(panel);
				panel.BeforeShow();
			}
		}

		public void Dispose()
		{
			// Null unless OpenInApp ran; panel and project are set only by Open.
			screen?.Quit();
			if (panel != null)
				panel.BeforeHide();
			if (project != null)
			{
				project.StopPeriodicActions();
				project.AnimationManager.Stop();
			}
		}

		int Value(string variable)
		{
			// Reads through Global.Project rather than the project field, so it also works after
			// OpenInApp, which leaves that field unset.
			return Global.Project.Variables[variable].ValueAsInt();
		}

		/// <summary>Opens project.xml (its body) with the panel main1 (its contents) through HMIActivity.</summary>
		void OpenInApp(string projectBody, string contents)
		{
			// The panel contents go into its Contents array, and FirstPanel makes main1 the panel
			// shown at start.
			screen = TestApp.Open(new Dictionary<string, string> {
				{ "project.xml", "<Project Version=\"3\"><String name=\"FirstPanel\">main1</String><Int name=\"ScreenWidth\">1280</Int><Int name=\"ScreenHeight\">800</Int>" + projectBody + "</Project>" },
				{ "panels/main1.xml", "<Panel><Array name=\"Contents\">" + contents + "</Array></Panel>" } });
		}

		/// <summary>
		/// Polls every 10 ms until done holds or ms runs out, then asserts once more, so a timeout
		/// fails the test.
		/// </summary>
		static void WaitUntil(Func<bool> done, int ms = 3000)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (!done() && sw.ElapsedMilliseconds < ms)
				Thread.Sleep(10);
			Assert.True(done());
		}

		static void Run(string actionXml)
		{
			// With whitespace dropped and MoveToContent on the root element, ParseOneMember reads
			// exactly the one action element passed in.
			XmlTextReader r = new XmlTextReader(new StringReader(actionXml)) { WhitespaceHandling = WhitespaceHandling.None };
			r.MoveToContent();
			ActionFactory.CreateActionView((CoreStruct)CoreObjectFactory.ParseOneMember(r)).Execute(null);
		}

		[Fact]
		public void PeriodicTriggerAndEventRunAtTheirRateAcrossHideAndShow()
		{
			Open("<Array name=\"Variables\">" + Var("ByTrigger", "INT") + Var("ByEvent", "INT") + "</Array>",
				"<Triggers><Trigger name=\"Periodic\"><Long name=\"PeriodInMs\">50</Long><Actions>" + Inc("ByTrigger") + "</Actions></Trigger></Triggers>" +
				"<Array name=\"Events\"><PeriodicEvent name=\"Tick\"><Long name=\"PeriodInMs\">50</Long><Actions>" + Inc("ByEvent") + "</Actions></PeriodicEvent></Array>");

			// Four show and hide cycles; the first uses the BeforeShow that Open already made.
			for (int cycle = 0; cycle < 4; cycle++)
			{
				if (cycle > 0)
					panel.BeforeShow();
				int trigger = Value("ByTrigger"), evt = Value("ByEvent");
				Thread.Sleep(500);
				panel.BeforeHide();
				// Counts are read 100 ms after hiding. With a 50 ms period, 500 ms shown gives
				// about 10 runs, and the range 5 to 14 allows for timing.
				Thread.Sleep(100);
				// About 10 runs of 50 ms in 500 ms each time, not one more run chain per cycle
				Assert.InRange(Value("ByTrigger") - trigger, 5, 14);
				Assert.InRange(Value("ByEvent") - evt, 5, 14);

				// Nothing runs while the panel is hidden
				trigger = Value("ByTrigger");
				evt = Value("ByEvent");
				Thread.Sleep(150);
				Assert.Equal(trigger, Value("ByTrigger"));
				Assert.Equal(evt, Value("ByEvent"));
			}
			// The panel is already hidden after the last cycle, so Dispose must not hide it again.
			panel = null;
		}

		[Fact]
		public void PropertyChangeTriggerRunsWhenItsPropertyChanges()
		{
			Open("<Array name=\"Variables\">" + Var("In", "INT") + Var("Out", "INT") + "</Array>",
				"<Triggers><Trigger name=\"PropertyChange\"><Int name=\"WatchProperty\">@Var:In</Int><Actions>" + Inc("Out") + "</Actions></Trigger></Triggers>");

			// Once when the panel shows, then once per change
			WaitUntil(() => Value("Out") == 1);
			project.Variables["In"].SetIntValue(7);
			WaitUntil(() => Value("Out") == 2);
			project.Variables["In"].SetIntValue(8);
			WaitUntil(() => Value("Out") == 3);
			// No further change to In follows, so Out must stay at 3 with no extra runs.
			Thread.Sleep(150);
			Assert.Equal(3, Value("Out"));
		}

		[Fact]
		public void StartAnimationAnimatesWithItsEasingAndRunsOnFinishActions()
		{
			// {0} is the variable the frame writes, and {1} holds extra members such as an
			// ExecuteCondition. Every frame eases from 0 to 100 with InQuadratic.
			string frame = "<Action name=\"SetAnimationFrameValueAction\"><Float name=\"Result\">@Var:{0}</Float>{1}" +
				"<Float name=\"StartValue\">0</Float><Float name=\"EndValue\">100</Float><String name=\"EaseType\">InQuadratic</String></Action>";
			// Blink belongs to the project and changes the panel to Blinked when it ends. Grow
			// (300 ms) and Gate (100 ms) belong to the panel.
			Open("<Array name=\"Variables\">" + Var("Level", "REAL") + Var("Done", "INT") + Var("Gated", "REAL") + Var("GatedDone", "INT") + Var("Enable", "BOOL") + "</Array>" +
				"<Animations><Animation name=\"Default\"><String name=\"Name\">Blink</String><Float name=\"DurationInMs\">100</Float>" +
				"<OnFinishActions><ChangePanelAction name=\"Go\"><String name=\"PanelName\">Blinked</String></ChangePanelAction></OnFinishActions></Animation></Animations>",
				"<Animations><Animation name=\"Default\"><String name=\"Name\">Grow</String><Float name=\"DurationInMs\">300</Float>" +
				"<Actions>" + string.Format(frame, "Level", "") + "</Actions><OnFinishActions>" + Inc("Done") + "</OnFinishActions></Animation>" +
				"<Animation name=\"Default\"><String name=\"Name\">Gate</String><Float name=\"DurationInMs\">100</Float>" +
				"<Actions>" + string.Format(frame, "Gated", "<Bool name=\"ExecuteCondition\">@Var:Enable</Bool>") + "</Actions><OnFinishActions>" + Inc("GatedDone") + "</OnFinishActions></Animation></Animations>");

			// Each frame's value against the fraction of the duration the animation gave it
			CoreStruct frameAction = (CoreStruct)((CoreArray)((CoreStruct)((CoreArray)panel.coreStruct.GetMember("Animations"))[0]).GetMember("Actions"))[0];
			List<float[]> frames = new List<float[]>();
			// Each change to Level stores the pair of PercentComplete and Level, under a lock
			// because the test thread reads frames too.
			project.Variables["Level"].Value.Changed += (s, e) => {
				lock (frames) frames.Add(new[] { frameAction.GetMemberValue("PercentComplete").ValueAsFloat(), project.Variables["Level"].ValueAsFloat() });
			};

			Run("<Action name=\"StartAnimation\"><String name=\"AnimationName\">Grow</String></Action>");
			WaitUntil(() => Value("Done") == 1);
			lock (frames)
			{
				// At least three frames must fall strictly between start and end.
				Assert.True(frames.FindAll(f => f[0] > 0 && f[0] < 1).Count >= 3);
				foreach (float[] f in frames)
					Assert.InRange(f[1], 100 * f[0] * f[0] - 0.01f, 100 * f[0] * f[0] + 0.01f);
				// The last frame reaches the end value of 100.
				Assert.Equal(100, frames[frames.Count - 1][1]);
			}

			// A project animation, started from the same action
			Run("<Action name=\"StartAnimation\"><String name=\"AnimationName\">Blink</String></Action>");
			WaitUntil(() => { lock (shownPanels) return shownPanels.Contains("Blinked"); });

			// The frame action's ExecuteCondition holds it back; the animation still finishes
			Run("<Action name=\"StartAnimation\"><String name=\"AnimationName\">Gate</String></Action>");
			WaitUntil(() => Value("GatedDone") == 1);
			// The frame action never wrote Gated because Enable was false.
			Assert.Equal(0, project.Variables["Gated"].ValueAsFloat());
			project.Variables["Enable"].SetBoolValue(true);
			Run("<Action name=\"StartAnimation\"><String name=\"AnimationName\">Gate</String></Action>");
			WaitUntil(() => Value("GatedDone") == 2);
			// With Enable true, the same animation writes Gated through to its end value.
			Assert.Equal(100, project.Variables["Gated"].ValueAsFloat());
		}

		[Fact]
		public void ProjectTriggerAndAnimationStartedByATouchWriteTheirVariables()
		{
			string frame = "<Action name=\"SetAnimationFrameValueAction\"><Float name=\"Result\">@Var:Level</Float>" +
				"<Float name=\"StartValue\">0</Float><Float name=\"EndValue\">100</Float><String name=\"EaseType\">Linear</String></Action>";
			// The project trigger Bump adds 100 to N, and the project animation Fill eases Level
			// linearly from 0 to 100.
			OpenInApp("<Array name=\"Variables\">" + Var("N", "INT") + Var("Level", "REAL") + Var("Done", "INT") + "</Array>" +
				"<Triggers><Trigger name=\"Default\"><String name=\"Name\">Bump</String><Actions>" +
				"<AddAction name=\"Add\"><Int name=\"Result\">@Var:N</Int><Int name=\"Operand\">100</Int></AddAction></Actions></Trigger></Triggers>" +
				"<Animations><Animation name=\"Default\"><String name=\"Name\">Fill</String><Float name=\"DurationInMs\">100</Float>" +
				"<Actions>" + frame + "</Actions><OnFinishActions>" + Inc("Done") + "</OnFinishActions></Animation></Animations>",
				TouchTests.Button("Bump", 0, "<Action name=\"StartTrigger\"><String name=\"TriggerName\">Bump</String></Action>") +
				TouchTests.Button("Fill", 200, "<Action name=\"StartAnimation\"><String name=\"AnimationName\">Fill</String></Action>"));

			// The taps at 50 and 250 aim at the buttons that TouchTests.Button placed with 0 and
			// 200.
			screen.Tap(50, 50);
			TestApp.WaitFor(() => Value("N") == 100);
			screen.Tap(250, 50);
			TestApp.WaitFor(() => Value("Done") == 1);
			Assert.Equal(100, Global.Project.Variables["Level"].ValueAsFloat());
			// A second tap must run the trigger again, taking N from 100 to 200.
			screen.Tap(50, 50);
			TestApp.WaitFor(() => Value("N") == 200);
		}

		[Fact]
		public void ConditionalEventsOnDeviceVariablesRunWhenTheirConditionComesTrue()
		{
			StringWriter log = new StringWriter();
			// ds.Port is written into the HMI1 device below, so the project connects to whatever
			// port the server reports.
			DataSharingServer ds = new DataSharingServer(0, log);
			ModbusServer plc = new ModbusServer(502, IPAddress.Loopback, log);
			ds.AddVariable("Level", "INT", "0");
			ds.Start();
			plc.Start();
			try {
				// Each event runs when its variable goes above 2 and increments that variable's
				// own Runs counter.
				string high = "<ConditionalEvent name=\"High\"><Int name=\"Variable\">@Var:{0}</Int><String name=\"Condition\">GreaterThan</String>" +
					"<Int name=\"Value\">2</Int><Actions>" + Inc("{0}Runs") + "</Actions></ConditionalEvent>";
				string text = "<Text name=\"{0}\"><Float name=\"X\">0</Float><Float name=\"Y\">0</Float><Float name=\"Width\">100</Float><Float name=\"Height\">50</Float><Color name=\"Color\">0xFFFFFFFF</Color><Float name=\"TextSize\">30</Float><String name=\"Value\">@Var:{0}</String></Text>";
				OpenInApp("<Array name=\"Devices\"><Device name=\"HMI1\"><String name=\"Protocol\">DataSharing</String><String name=\"IPAddress\">127.0.0.1</String>" +
					"<Int name=\"Port\">" + ds.Port + "</Int></Device><Device name=\"PLC\"><String name=\"Protocol\">Modbus</String><String name=\"IPAddress\">127.0.0.1</String></Device></Array>" +
					"<Array name=\"Variables\"><Variable name=\"Level\"><String name=\"DataType\">INT</String><String name=\"Device\">HMI1</String><String name=\"Address\">Level</String></Variable>" +
					"<Variable name=\"Speed\"><String name=\"DataType\">INT</String><String name=\"Device\">PLC</String><String name=\"Address\">100</String></Variable>" +
					Var("LevelRuns", "INT") + Var("SpeedRuns", "INT") + "</Array>" +
					"<Array name=\"Events\">" + string.Format(high, "Level") + string.Format(high, "Speed") + "</Array>",
					// The devices read the variables that the panel shows
					string.Format(text, "Level") + string.Format(text, "Speed"));

				// 3, 4, 3 run each once; back under and over again runs it again
				foreach (int v in new[] { 3, 4, 3, 1, 5 }) {
					ds.Command("set Level " + v);
					plc.Command("reg 100 " + v);
					// Waits until both devices' values have been read back, then gives the events
					// 100 ms to run.
					TestApp.WaitFor(() => Value("Level") == v && Value("Speed") == v);
					Thread.Sleep(100);
				}
				// Tracing the values 3, 4, 3, 1, 5 against the condition above 2: the first 3
				// crosses over (run 1), 4 and 3 stay over, 1 drops under, and 5 crosses again (run
				// 2).
				Assert.Equal(2, Value("LevelRuns"));
				Assert.Equal(2, Value("SpeedRuns"));
			} finally {
				// The servers stop even when an assertion fails.
				ds.Stop();
				plc.Stop();
			}
		}

		[Fact]
		public void ConditionalEventRunsItsActionsWhenItsVariableMeetsItsCondition()
		{
			Open("<Array name=\"Variables\">" + Var("Level", "INT") + "</Array>" +
				"<Array name=\"Events\"><ConditionalEvent name=\"High\"><Int name=\"Variable\">@Var:Level</Int>" +
				"<String name=\"Condition\">GreaterThan</String><Int name=\"Value\">10</Int>" +
				"<Actions><ChangePanelAction name=\"Go\"><String name=\"PanelName\">Alarm</String></ChangePanelAction></Actions></ConditionalEvent></Array>");

			project.Variables["Level"].SetIntValue(5);
			project.Variables["Level"].SetIntValue(10);
			// Neither 5 nor 10 is greater than 10.
			Assert.Empty(shownPanels);
			project.Variables["Level"].SetIntValue(20);
			// This is checked right after SetIntValue with no wait, so the event's actions must
			// run within that call.
			Assert.Equal(new[] { "Alarm" }, shownPanels);
		}

		[Theory]
		[InlineData("GreaterThan", "false", true, 1)]
		[InlineData("GreaterThan", "true", false, 0)]
		[InlineData("GreaterThanOrEqualTo", "false", false, 1)]
		[InlineData("GreaterThanOrEqualTo", "true", false, 0)]
		[InlineData("LessThan", "true", false, 1)]
		[InlineData("LessThanOrEqualTo", "true", true, 1)]
		[InlineData("LessThanOrEqualTo", "false", true, 0)]
		public void ConditionalEventOnABoolComparesItAsZeroOrOne(string condition, string value, bool set, int runs)
		{
			Open("<Array name=\"Variables\">" + Var("Flag", "BOOL") + Var("Runs", "INT") + "</Array>" +
				"<Array name=\"Events\"><ConditionalEvent name=\"E\"><Bool name=\"Variable\">@Var:Flag</Bool><String name=\"Condition\">" + condition +
				"</String><Bool name=\"Value\">" + value + "</Bool><Actions>" + Inc("Runs") + "</Actions></ConditionalEvent></Array>");

			// With false as 0 and true as 1, the rows compare the new value to the set one: for
			// example, true GreaterThan false is 1 > 0, one run, and true LessThanOrEqualTo false
			// is 1 <= 0, no run.
			project.Variables["Flag"].SetBoolValue(set);
			// Read straight after the set, so the event must run within SetBoolValue.
			Assert.Equal(runs, Value("Runs"));
		}

		[Fact]
		public void StringVariableReadsBackTheBoolsAndFractionsWrittenToIt()
		{
			Open("<Array name=\"Variables\">" + Var("S", "STRING") + Var("T", "STRING") + "</Array>");
			project.Variables["S"].SetBoolValue(true);
			Run("<ToggleAction name=\"Flip\"><String name=\"Result\">@Var:S</String></ToggleAction>");
			// A string holding true toggles to "0".
			Assert.Equal("0", project.Variables["S"].ValueAsString());

			System.Globalization.CultureInfo saved = System.Globalization.CultureInfo.CurrentCulture;
			try {
				// de-DE writes and reads fractions with a comma. Three additions of 0.5 to "0"
				// must still give 1.5, so the text written and the text parsed must agree under
				// this culture.
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				project.Variables["T"].SetStringValue("0");
				for (int i = 0; i < 3; i++)
					Run("<AddAction name=\"Add\"><String name=\"Result\">@Var:T</String><Float name=\"Operand\">0.5</Float></AddAction>");
				Assert.Equal(1.5, project.Variables["T"].ValueAsDouble());
			} finally {
				// CurrentCulture is restored so later tests on this thread see the culture they
				// started with.
				System.Globalization.CultureInfo.CurrentCulture = saved;
			}
		}
	}
}
