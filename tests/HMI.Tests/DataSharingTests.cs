using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using Device;
using HMI.Communications;
using HMI.Core;
using HMI.CustomViews;
using HMI.DataHandling;
using HMI.Devices;
using HMI.Requests;
using HMI.Utils;
using HMI.Variables;
using RemoteDevice;
using Xunit;

namespace HMI.Tests
{
	/// <summary>
	/// A project with a DataSharing device and two of its alarm groups against the DataSharing
	/// stand-in on 127.0.0.1, opened through HMIActivity; and the demo project's alarm screen.
	/// </summary>
	[Collection("Global")]
	public class DataSharingTests : IDisposable
	{
		// Variable name, project type, stand-in type, first value.
		static readonly string[][] Vars = {
			new[] { "Flag", "BOOL", "BOOL", "true" },
			new[] { "Small", "INT", "INT", "-5" },
			new[] { "Word", "UINT", "UINT", "65000" },
			new[] { "Count", "DINT", "DINT", "100000" },
			new[] { "Big", "UDINT", "UDINT", "4000000000" },
			new[] { "Total", "Integer", "INTEGER", "-2" },
			new[] { "Temp", "REAL", "REAL", "21.5" },
			new[] { "Label", "STRING", "STRING", "Hello" },
		};

		const string ProjectXml = @"<Project Version=""3"">
	<String name=""FirstPanel"">main1</String>
	<Int name=""ScreenWidth"">1280</Int>
	<Int name=""ScreenHeight"">800</Int>
	<Array name=""Devices"">
		<Device name=""HMI1"">
			<String name=""Protocol"">DataSharing</String>
			<String name=""IPAddress"">{2}</String>
			<Int name=""Port"">{0}</Int>
		</Device>
	</Array>
	<Array name=""Variables"">{1}</Array>
	<Array name=""Alarms"">
		<Alarm name=""A1""><String name=""Device"">HMI1</String><String name=""Name"">Line1</String></Alarm>
		<Alarm name=""A2""><String name=""Device"">HMI1</String><String name=""Name"">Line2</String></Alarm>
	</Array>
</Project>";

		/// <summary>
		/// {0} is the view name, {1} its X and {2} the OnTouchUp actions; every button spans Y
		/// 600..700 and 200 in width, so a tap at y 650 hits the button covering x, e.g. x 350
		/// falls in 250..450.
		/// </summary>
		const string Button = @"<Rectangle name=""{0}"">
			<Float name=""X"">{1}</Float><Float name=""Y"">600</Float><Float name=""Width"">200</Float><Float name=""Height"">100</Float>
			<Color name=""Color"">0xFF3A8FD8</Color>
			<Array name=""Events""><Array name=""OnTouchUp"">{2}</Array></Array>
		</Rectangle>";

		readonly StringWriter log = new StringWriter();
		readonly DataSharingServer server;
		/// <summary>
		/// Set by Open or by the demo test; Dispose quits it only when set.
		/// </summary>
		Screen screen;

		public DataSharingTests()
		{
			// Built with port 0 and started before any test body, so Open reads server.Port only
			// after Start.
			server = new DataSharingServer(0, log);
			foreach (string[] v in Vars)
				server.AddVariable(v[0], v[2], v[3]);
			server.AddAlarm("Line1", 1, "Tank 1 level high");
			server.AddAlarm("Line1", 2, "Pump 2 overload");
			server.AddAlarm("Line2", 7, "Door 3 open");
			server.Start();
		}

		public void Dispose()
		{
			// xUnit disposes the instance after each test; the app screen is quit before the
			// server it talks to is stopped.
			screen?.Quit();
			server.Stop();
		}

		void Open(string address = "127.0.0.1", int port = 0)
		{
			string vars = "", texts = "";
			for (int i = 0; i < Vars.Length; i++) {
				vars += "<Variable name=\"" + Vars[i][0] + "\"><String name=\"DataType\">" + Vars[i][1] + "</String>"
					+ "<String name=\"Device\">HMI1</String><String name=\"Address\">" + Vars[i][0] + "</String></Variable>";
				// Texts go four to a row, 320 apart, rows 120 apart from y 100: Total, index 5,
				// gets X 5 % 4 * 320 = 320 and Y 100 + 5 / 4 * 120 = 220. Each is named after its
				// variable plus "Text", the name Text(variable) looks for.
				texts += "<Text name=\"" + Vars[i][0] + "Text\"><Float name=\"X\">" + (i % 4 * 320) + "</Float><Float name=\"Y\">" + (100 + i / 4 * 120)
					+ "</Float><Float name=\"Width\">300</Float><Float name=\"Height\">80</Float><Color name=\"Color\">0xFFFFFFFF</Color>"
					+ "<Float name=\"TextSize\">30</Float><String name=\"Value\">@Var:" + Vars[i][0] + "</String></Text>";
			}
			// Buttons at X 0, 250, 500, 750 and 1000 write 1234 to Small, 2.5 to Temp and "Run" to
			// Label, toggle Flag, and change to the alarmpanel panel; the tests tap their middles
			// at x 100, 350, 600, 850 and 1100.
			string buttons = string.Format(Button, "SetSmall", 0, "<SetValueAction name=\"Set\"><Int name=\"Result\">@Var:Small</Int><Int name=\"Operand\">1234</Int></SetValueAction>")
				+ string.Format(Button, "SetTemp", 250, "<SetValueAction name=\"Set\"><Float name=\"Result\">@Var:Temp</Float><Float name=\"Operand\">2.5</Float></SetValueAction>")
				+ string.Format(Button, "SetLabel", 500, "<SetValueAction name=\"Set\"><String name=\"Result\">@Var:Label</String><String name=\"Operand\">Run</String></SetValueAction>")
				+ string.Format(Button, "ToggleFlag", 750, "<ToggleAction name=\"Toggle\"><Bool name=\"Result\">@Var:Flag</Bool></ToggleAction>")
				+ string.Format(Button, "Alarms", 1000, "<ChangePanelAction name=\"Go\"><String name=\"PanelName\">alarmpanel</String></ChangePanelAction>");
			screen = TestApp.Open(new Dictionary<string, string> {
				{ "project.xml", string.Format(ProjectXml, port == 0 ? server.Port : port, vars, address) },
				{ "panels/main1.xml", "<Panel><Color name=\"Color\">0xFF1E2A36</Color><Array name=\"Contents\">" + texts + buttons + "</Array></Panel>" } });
		}

		// The text the panel's Text widget bound to the variable shows.
		static string Text(string variable)
		{
			// Reads the private textToDisplay field by reflection; null when no child of the
			// current panel view has that name.
			foreach (HMI.Views.DisplayObjectView view in Global.Activity.currPanelView.childViews)
				if (view.coreStruct.Name == variable + "Text")
					return (string)typeof(HMI.Views.TextView).GetField("textToDisplay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
			return null;
		}

		void WaitForTexts(params string[] texts)
		{
			// texts needs one entry per Vars row, in Vars order.
			TestApp.WaitFor(() => Enumerable.Range(0, Vars.Length).All(i => Text(Vars[i][0]) == texts[i]));
		}

		bool Logged(string line)
		{
			// Matching with the newline keeps "ds write Small = 12" from matching a logged "ds
			// write Small = 1234".
			lock (log) return log.ToString().Contains(line + Environment.NewLine);
		}

		// The screen point at the middle of a view of the window or of a dialog.
		void TapView(View view)
		{
			float x = view.Width / 2f, y = view.Height / 2f;
			// Adds each ancestor's Left and Top until the parent is not a View: a 200x100 view at
			// 10,20 inside a parent at 0,500 gives 100+10+0 = 110 and 50+20+500 = 570.
			for (View v = view; v != null; v = v.Parent as View) {
				x += v.Left;
				y += v.Top;
			}
			screen.Tap(x, y);
		}

		static AbstractAlarmView AlarmScreen()
		{
			// Only the direct children of rootLayout are searched; null until an alarm screen has
			// been added.
			ViewGroup root = Global.Activity.FindViewById<FrameLayout>(Resource.Id.rootLayout);
			for (int i = 0; i < root.ChildCount; i++)
				if (root.GetChildAt(i) is AbstractAlarmView alarms)
					return alarms;
			return null;
		}

		static bool AlarmScreenShown()
		{
			AbstractAlarmView alarms = AlarmScreen();
			return alarms != null && alarms.Visibility == ViewStates.Visible;
		}

		static List<View> RowViews()
		{
			// Only the ListView's current child views are taken, so rows outside the visible area
			// are not counted.
			ListView list = AlarmScreen().FindViewById<ListView>(Resource.Id.list_of_alarms);
			return Enumerable.Range(0, list.ChildCount).Select(i => list.GetChildAt(i)).ToList();
		}

		// Each row of the alarm list: state, message, time and whether its ACK button shows.
		static List<string[]> Rows()
		{
			return RowViews().Select(row => new[] { row.FindViewById<TextView>(Resource.Id.alarm_state).Text, row.FindViewById<TextView>(Resource.Id.alarm_message).Text,
				row.FindViewById<TextView>(Resource.Id.alarm_timestamp).Text, row.FindViewById<Button>(Resource.Id.button_ack).Visibility == ViewStates.Visible ? "ack" : "" }).ToList();
		}

		static string Shown(int viewId, int textId)
		{
			// Finds the control by id inside the alarm screen, then the text view inside it, such
			// as a selector's spinner label.
			return AlarmScreen().FindViewById<View>(viewId).FindViewById<TextView>(textId).Text;
		}

		static string AckAllCount()
		{
			// The label the tests compare with the number of unacknowledged alarms: "3", then "2",
			// then "0".
			return Shown(Resource.Id.alarmview_ack_all, Resource.Id.button_label);
		}

		// "state message ack" per row, in text order (alarms raised in the same second may list in either order).
		static string RowList()
		{
			// Trim drops the trailing space when a row has no ACK button; ordinal order puts
			// "Acknowledged" before "Active" since 'k' < 't', and "Active" before
			// "Unacknowledged".
			return string.Join("|", Rows().Select(r => (r[0] + " " + r[1] + " " + r[3]).Trim()).OrderBy(r => r, StringComparer.Ordinal));
		}

		static AlertDialog TopDialog()
		{
			// The most recently shown dialog when it is an AlertDialog, otherwise null;
			// Dialog.Shown is locked while read.
			lock (Dialog.Shown) return Dialog.Shown.LastOrDefault() as AlertDialog;
		}

		void ChooseInDialog(int row)
		{
			// Waits until the top dialog lists more than row items, then taps that item's middle;
			// row counts from 0.
			TestApp.WaitFor(() => TopDialog() != null && TopDialog().ListView.ChildCount > row);
			TapView(TopDialog().ListView.GetChildAt(row));
		}

		[Fact]
		public void PanelShowsValuesAndFollowsChanges()
		{
			Open();
			// Flag's true shows as "1".
			WaitForTexts("1", "-5", "65000", "100000", "4000000000", "-2", "21.5", "Hello");

			foreach (string command in new[] { "set Flag 0", "set Small 42", "set Word 7", "set Count -9", "set Big 5", "set Total 123456", "set Temp -0.25", "set Label Bye" })
				Assert.True(server.Command(command));
			WaitForTexts("0", "42", "7", "-9", "5", "123456", "-0.25", "Bye");
		}

		[Fact]
		public void TouchWritesValues()
		{
			Open();
			WaitForTexts("1", "-5", "65000", "100000", "4000000000", "-2", "21.5", "Hello");

			// x 100, y 650 is the middle of SetSmall, which spans X 0..200 and Y 600..700.
			screen.Tap(100, 650);
			TestApp.WaitFor(() => Logged("ds write Small = 1234") && Text("Small") == "1234");
			Assert.Equal("1234", server.GetValue("Small"));

			screen.Tap(350, 650);
			TestApp.WaitFor(() => Logged("ds write Temp = 2.5") && Text("Temp") == "2.5");

			screen.Tap(600, 650);
			TestApp.WaitFor(() => Logged("ds write Label = Run") && Text("Label") == "Run");

			screen.Tap(850, 650);
			TestApp.WaitFor(() => Logged("ds write Flag = false") && Text("Flag") == "0");
			Assert.Equal("false", server.GetValue("Flag"));
		}

		[Fact]
		public void DeviceConnectsToAnIPv6Address()
		{
			// A listener on ::1 with a system-chosen port takes the device's place; the test
			// passes once a connection is pending on it, so no DataSharing exchange is needed.
			TcpListener v6 = new TcpListener(IPAddress.IPv6Loopback, 0);
			v6.Start();
			try
			{
				Open("::1", ((IPEndPoint)v6.LocalEndpoint).Port);
				TestApp.WaitFor(() => v6.Pending());
			}
			finally
			{
				// Stopped even when the wait throws.
				v6.Stop();
			}
		}

		[Fact]
		public void AlarmScreenListsAcknowledgesAndFilters()
		{
			Open();
			// x 1100 hits the Alarms button, which changes to the alarm panel.
			screen.Tap(1100, 650);
			// All three seeded alarms start active and unacknowledged, so the ack-all label reads
			// 3.
			TestApp.WaitFor(() => AlarmScreenShown() && Rows().Count == 3 && AckAllCount() == "3");
			TestApp.WaitFor(() => RowList() == "Active Door 3 open ack|Active Pump 2 overload ack|Active Tank 1 level high ack");
			TestApp.OnUi(() => {
				foreach (string[] row in Rows())
					Assert.True(Math.Abs((DateTime.ParseExact(row[2], "yyyy/MM/dd HH:mm:ss", CultureInfo.CurrentCulture) - DateTime.Now).TotalSeconds) < 60, row[2]);
				Assert.Equal("Groups: 2 of 2", Shown(Resource.Id.alarmview_groupselect, Resource.Id.spinner_label));
				Assert.Equal("Active", Shown(Resource.Id.alarmview_viewselect, Resource.Id.spinner_label));
			});
			// Saves a screenshot to the temp folder; nothing here reads it back.
			screen.Draw().SavePng(Path.Combine(Path.GetTempPath(), "datasharing-alarms.png"));

			// Acknowledge one, then all.
			TestApp.OnUi(() => TapView(RowViews().First(r => r.FindViewById<TextView>(Resource.Id.alarm_message).Text == "Pump 2 overload").FindViewById<Button>(Resource.Id.button_ack)));
			// Acknowledging one alarm logs its group and id, lowers the count to 2 and hides that
			// row's ACK button.
			TestApp.WaitFor(() => Logged("ds ack Line1 2") && AckAllCount() == "2"
				&& RowList() == "Acknowledged Pump 2 overload|Active Door 3 open ack|Active Tank 1 level high ack");
			TestApp.OnUi(() => TapView(AlarmScreen().FindViewById<View>(Resource.Id.alarmview_ack_all)));
			// Ack-all logs one line per group, Line1 and Line2.
			TestApp.WaitFor(() => Logged("ds ack-all Line1") && Logged("ds ack-all Line2") && AckAllCount() == "0"
				&& RowList() == "Acknowledged Door 3 open|Acknowledged Pump 2 overload|Acknowledged Tank 1 level high");

			// A returned, acknowledged alarm leaves the active list for the history.
			Assert.True(server.Command("clear Line1 1"));
			// Tank 1 level high, acknowledged and now cleared, leaves the active list.
			TestApp.WaitFor(() => RowList() == "Acknowledged Door 3 open|Acknowledged Pump 2 overload");

			TestApp.OnUi(() => TapView(AlarmScreen().FindViewById<View>(Resource.Id.alarmview_viewselect)));
			// Choice 1 of the view selector is History, where the cleared alarm shows as Returned.
			ChooseInDialog(1);
			TestApp.WaitFor(() => TopDialog() == null && Shown(Resource.Id.alarmview_viewselect, Resource.Id.spinner_label) == "History"
				&& RowList() == "Returned Tank 1 level high");
			TestApp.OnUi(() => TapView(AlarmScreen().FindViewById<View>(Resource.Id.alarmview_viewselect)));
			ChooseInDialog(2);
			// Choice 2 lists all 7 rows and hides the ack-all button.
			TestApp.WaitFor(() => Rows().Count == 7 && AlarmScreen().FindViewById<View>(Resource.Id.alarmview_ack_all).Visibility == ViewStates.Gone);
			TestApp.OnUi(() => TapView(AlarmScreen().FindViewById<View>(Resource.Id.alarmview_viewselect)));
			// Choice 0 returns to the active list.
			ChooseInDialog(0);
			TestApp.WaitFor(() => RowList() == "Acknowledged Door 3 open|Acknowledged Pump 2 overload");

			// Hiding group Line2 leaves Line1's alarms.
			TestApp.OnUi(() => TapView(AlarmScreen().FindViewById<View>(Resource.Id.alarmview_groupselect)));
			// Row 1 of the group dialog turns Line2 off, and its entry then reads "[ ] HMI1 -
			// Line2".
			ChooseInDialog(1);
			TestApp.WaitFor(() => TopDialog().ListView.GetChildAt(1) is TextView t && t.Text == "[ ] HMI1 - Line2"
				&& Shown(Resource.Id.alarmview_groupselect, Resource.Id.spinner_label) == "Groups: 1 of 2"
				&& RowList() == "Acknowledged Pump 2 overload");
			// A new alarm in the hidden group Line2 stays out of the list, while Line1's new one
			// shows with an ACK button and raises the ack-all count to 1.
			Assert.True(server.Command("alarm Line2 8 Fan 4 stopped"));
			Assert.True(server.Command("alarm Line1 3 Valve 5 stuck"));
			TestApp.WaitFor(() => RowList() == "Acknowledged Pump 2 overload|Active Valve 5 stuck ack" && AckAllCount() == "1");
			// The first Back closes the group dialog and the second the alarm screen; the activity
			// must still not be finishing.
			screen.Back();
			TestApp.WaitFor(() => TopDialog() == null && AlarmScreenShown());

			screen.Back();
			TestApp.WaitFor(() => !AlarmScreenShown() && Global.Activity.currPanelView.coreStruct.Name == "main1");
			TestApp.OnUi(() => Assert.False(Global.Activity.IsFinishing));
		}

		[Fact]
		public void AlarmScreenBackButtonReturnsToPanel()
		{
			Open();
			// Opens the alarm screen without tapping the Alarms button.
			TestApp.OnUi(() => Global.Project.ParseURLDataPath("/alarm"));
			TestApp.WaitFor(() => AlarmScreenShown() && Rows().Count == 3);
			TestApp.OnUi(() => TapView(AlarmScreen().FindViewById<View>(Resource.Id.alarm_bar_back)));
			TestApp.WaitFor(() => !AlarmScreenShown());
			// Shown again, it follows the stand-in once more.
			screen.Tap(1100, 650);
			Assert.True(server.Command("clear Line2 7"));
			TestApp.WaitFor(() => AlarmScreenShown() && RowList() == "Active Pump 2 overload ack|Active Tank 1 level high ack|Unacknowledged Door 3 open ack");
		}

		[Fact]
		public void DemoProjectAlarmScreenShowsDemoAlarms()
		{
			TestApp.Start();
			lock (Dialog.Shown)
				Dialog.Shown.Clear();
			// A fresh GUID-based name for the application id and directory keeps each run apart.
			string name = "demo-alarms-" + Guid.NewGuid().ToString("N");
			screen = Screen.Launch("HMI.Activities.HMIActivity", new Dictionary<string, string> {
				{ "Demo", "true" }, { "ProjectZip", "DemoProject" }, { "DeviceUuid", Guid.NewGuid().ToString() },
				{ "ApplicationUuid", name }, { "DeviceDirectoryName", name }, { "Version", "3" }, { "Timestamp", "1" } }, 1280, 800);
			TestApp.WaitFor(() => Global.Activity.currPanelView != null);

			TestApp.OnUi(() => Global.Project.ParseURLDataPath("/alarm"));
			// The demo view has its own state words, ACK, ACTIVE and RTN, with one alarm left to
			// acknowledge.
			TestApp.WaitFor(() => AlarmScreen() is DemoAlarmView && AlarmScreenShown()
				&& RowList() == "ACK Pump 2 overload|ACTIVE Tank 1 level high ack" && AckAllCount() == "1"
				&& Shown(Resource.Id.alarmview_groupselect, Resource.Id.spinner_label) == "Groups: 2 of 2");
			screen.Draw().SavePng(Path.Combine(Path.GetTempPath(), "datasharing-demo-alarms.png"));

			TestApp.OnUi(() => TapView(AlarmScreen().FindViewById<View>(Resource.Id.alarmview_viewselect)));
			ChooseInDialog(1);
			TestApp.WaitFor(() => RowList() == "RTN Door 3 open");
			screen.Back();
			TestApp.WaitFor(() => !AlarmScreenShown());
		}

		/// <summary>Counts what is queued for the device, which no thread services here.</summary>
		class QueueCountingDevice : DataSharingDevice
		{
			/// <summary>
			/// The alarm packet test addresses a client group named "Panel9$0".
			/// </summary>
			public QueueCountingDevice() : base(new CoreStruct("Panel9", "Device"))
			{
			}

			public int Queued { get { return requests.Count; } }
		}

		/// <summary>Counts the active-alarm counts it is told.</summary>
		class CountListener : IRemoteAlarmCountListener
		{
			public int Updates;
			/// <summary>
			/// Counts every call, whatever the type and count.
			/// </summary>
			public void NotifyAlarmCountUpdate(AlarmCountType type, int count) { Updates++; }
			public AlarmCountType GetCountType() { return AlarmCountType.ACTIVE_ALL; }
		}

		[Fact]
		public void LostConnectionFailsTheCurrentRequestAndDropsItsMessages()
		{
			TestApp.Start();
			QueueCountingDevice device = new QueueCountingDevice();
			CoreStruct levelStruct = new CoreStruct("Level", "Variable");
			levelStruct.AddMember(new CoreValueString("DataType", "REAL"));
			RemoteVariable level = new RemoteVariable(levelStruct) { Address = "Level" };
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			// Not connected, a request's send fails and leaves it current until the connection is reset.
			WriteRequest write = new WriteRequest(level, new CoreValueFloat("Value", 2.5f));
			SubscribeRequest subscribe = new SubscribeRequest(new List<RemoteVariable> { level }, 1);
			foreach (Request request in new Request[] { write, subscribe }) {
				// Cleared before each request so the assertion shows that this request set it.
				level.IsUnreliable = false;
				device.EnqueueRequest(request);
				// Both private methods are called through reflection, service first, then reset.
				typeof(DataSharingDevice).GetMethod("ServiceRequestQueue", flags).Invoke(device, null);
				typeof(DataSharingDevice).GetMethod("ResetConnection", flags).Invoke(device, null);
				Assert.Equal(RequestState.Failed, request.State);
				Assert.True(level.IsUnreliable);
			}
			// After both resets no message is left in the private pendingMessages collection.
			Assert.Empty((ICollection)typeof(DataSharingDevice).GetField("pendingMessages", flags).GetValue(device));
		}

		[Fact]
		public void OutOfSequenceAlarmPacketResubscribesOnce()
		{
			TestApp.Start();
			// The group manager is static, so it is reset before and after to keep its state from
			// reaching other tests.
			DsRemoteAlarmGroupManager.ResetGroupManager();
			QueueCountingDevice device = new QueueCountingDevice();
			device.SubscribeRemoteAlarmGroup("Line1");
			CountListener counts = new CountListener();
			DsRemoteAlarmGroupManager.RegisterCountListener(counts);

			// Session, opcode 2 (update), server and client group names, then packet id 5 where 0 is due.
			MemoryStream packet = new MemoryStream();
			packet.WriteByte(0);
			packet.WriteByte(2);
			foreach (string s in new[] { "Line1", "Panel9$0" }) {
				packet.WriteByte(0);
				// Names are written as a two-byte big-endian length with the high byte 0, so only
				// names under 256 UTF-16 units fit this way, followed by UTF-16BE text.
				packet.WriteByte((byte)s.Length);
				byte[] text = Encoding.BigEndianUnicode.GetBytes(s);
				packet.Write(text, 0, text.Length);
			}
			packet.Write(new byte[] { 0, 0, 0, 5 }, 0, 4);
			// The parse succeeds, one request is queued on the device and the count listener is
			// told once.
			Assert.True(DsRemoteAlarmGroupManager.ParseDsUpdate(new DataBuffer(packet.ToArray())));
			Assert.Equal(1, device.Queued);
			Assert.Equal(1, counts.Updates);
			DsRemoteAlarmGroupManager.ResetGroupManager();
		}

		[Fact]
		public void RemovedSubscriptionGroupIsForgotten()
		{
			RemoteVariable level = new RemoteVariable(new CoreStruct("Level", "Variable"));
			RemoteVariable count = new RemoteVariable(new CoreStruct("Count", "Variable"));
			SubscribeListController subscriptions = new SubscribeListController();
			List<VarRefCounter> added, removed;
			// Group 1 holds Level and Count, group 2 Level only; removing group 1 reports just
			// Count, since group 2 still holds Level.
			subscriptions.SetSubscriptionGroup(1, new List<RemoteVariable> { level, count }, out added, out removed);
			subscriptions.SetSubscriptionGroup(2, new List<RemoteVariable> { level }, out added, out removed);
			subscriptions.RemoveSubscriptionGroup(1, out removed);
			Assert.Equal(new[] { count }, removed.Select(v => v.TheVariable));

			// Group 1 again: only Count comes back, and Level, still in group 2, stays.
			subscriptions.SetSubscriptionGroup(1, new List<RemoteVariable> { count }, out added, out removed);
			Assert.Equal(new[] { count }, added.Select(v => v.TheVariable));
			// Nothing left group 1 in that change, so removed comes back null rather than empty.
			Assert.Null(removed);
			// The same through the calls that keep no account of what changed.
			subscriptions.SetSubscriptionGroup(1, new List<RemoteVariable> { level, count });
			subscriptions.RemoveSubscriptionGroup(1);
			subscriptions.RemoveSubscriptionGroup(1);
			// After group 1 is removed twice, only group 2's Level is left in the interest list.
			Assert.Equal(new[] { level }, subscriptions.GetCurrentInterestList().Select(v => v.TheVariable));
		}
	}
}
