/*
 * Runs a Modbus server on a free loopback port with seeded registers, then opens a project whose
 * PLC device points at that port. The project comes with a panel of Text widgets bound to its
 * variables and four rectangles whose touch actions write to them. Open fills both XML templates
 * through string.Format; Text reads what a widget displays from a private field, and WaitForPanel
 * polls until all four match. The server's log records each write, so Logged can check which
 * registers a tap touched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Device;
using HMI.Core;
using HMI.Devices;
using HMI.Projects;
using HMI.Utils;
using HMI.Views;
using RemoteDevice;
using Xunit;

namespace HMI.Tests
{
	/// <summary>
	/// A project with a Modbus device on 127.0.0.1 and the port it sets against the PLC stand-in,
	/// opened through HMIActivity.
	/// </summary>
	[Collection("Global")]
	public class ModbusTests : IDisposable
	{
		/// <summary>
		/// {0} is the server's port. Count (DINT) and Total (Integer) take two registers each,
		/// 101-102 and 120-121; Label's 8 bytes take 110-113; Bad's address is no number.
		/// </summary>
		const string ProjectXml = @"<Project Version=""3"">
	<String name=""FirstPanel"">main1</String>
	<Int name=""ScreenWidth"">1280</Int>
	<Int name=""ScreenHeight"">800</Int>
	<Array name=""Devices"">
		<Device name=""PLC"">
			<String name=""Protocol"">Modbus</String>
			<String name=""IPAddress"">127.0.0.1</String>
			<Int name=""Port"">{0}</Int>
		</Device>
	</Array>
	<Array name=""Variables"">
		<Variable name=""Speed"">
			<String name=""DataType"">INT</String>
			<String name=""Device"">PLC</String>
			<String name=""Address"">100</String>
		</Variable>
		<Variable name=""Count"">
			<String name=""DataType"">DINT</String>
			<String name=""Device"">PLC</String>
			<String name=""Address"">101</String>
		</Variable>
		<Variable name=""Label"">
			<String name=""DataType"">STRING</String>
			<Int name=""NoOfBytes"">8</Int>
			<String name=""Device"">PLC</String>
			<String name=""Address"">110</String>
		</Variable>
		<Variable name=""Total"">
			<String name=""DataType"">Integer</String>
			<String name=""Device"">PLC</String>
			<String name=""Address"">120</String>
		</Variable>
		<Variable name=""Bad"">
			<String name=""DataType"">INT</String>
			<String name=""Device"">PLC</String>
			<String name=""Address"">D100</String>
		</Variable>
	</Array>
</Project>";

		/// <summary>
		/// {0} takes the generated Text widgets, so any literal brace here would have to be doubled
		/// for string.Format. Taps at (200, 450), (640, 450), (1080, 450) and (200, 570) fall in
		/// SetSpeed, AddCount, SetLabel and SetTotal.
		/// </summary>
		const string PanelXml = @"<Panel>
	<Color name=""Color"">0xFF1E2A36</Color>
	<Array name=""Contents"">
		{0}
		<Rectangle name=""SetSpeed"">
			<Float name=""X"">0</Float><Float name=""Y"">400</Float><Float name=""Width"">400</Float><Float name=""Height"">100</Float>
			<Color name=""Color"">0xFF3A8FD8</Color>
			<Array name=""Events""><Array name=""OnTouchUp"">
				<SetValueAction name=""Set""><Int name=""Result"">@Var:Speed</Int><Int name=""Operand"">1234</Int></SetValueAction>
			</Array></Array>
		</Rectangle>
		<Rectangle name=""AddCount"">
			<Float name=""X"">440</Float><Float name=""Y"">400</Float><Float name=""Width"">400</Float><Float name=""Height"">100</Float>
			<Color name=""Color"">0xFF3A8FD8</Color>
			<Array name=""Events""><Array name=""OnTouchUp"">
				<IncrementAction name=""Inc""><Int name=""Result"">@Var:Count</Int></IncrementAction>
			</Array></Array>
		</Rectangle>
		<Rectangle name=""SetLabel"">
			<Float name=""X"">880</Float><Float name=""Y"">400</Float><Float name=""Width"">400</Float><Float name=""Height"">100</Float>
			<Color name=""Color"">0xFF3A8FD8</Color>
			<Array name=""Events""><Array name=""OnTouchUp"">
				<SetValueAction name=""Set""><String name=""Result"">@Var:Label</String><String name=""Operand"">AB</String></SetValueAction>
			</Array></Array>
		</Rectangle>
		<Rectangle name=""SetTotal"">
			<Float name=""X"">0</Float><Float name=""Y"">520</Float><Float name=""Width"">400</Float><Float name=""Height"">100</Float>
			<Color name=""Color"">0xFF3A8FD8</Color>
			<Array name=""Events""><Array name=""OnTouchUp"">
				<SetValueAction name=""Set""><Int name=""Result"">@Var:Total</Int><Int name=""Operand"">70000</Int></SetValueAction>
			</Array></Array>
		</Rectangle>
	</Array>
</Panel>";

		/// <summary>
		/// The variables WaitForPanel expects on every panel; Open can add more.
		/// </summary>
		static readonly string[] Shown = { "Speed", "Count", "Label", "Total" };

		readonly StringWriter log = new StringWriter();
		readonly ModbusServer server;
		Screen screen;

		public ModbusTests()
		{
			// Port 0 lets the system choose a free port, which Open reads back from server.Port.
			server = new ModbusServer(0, IPAddress.Loopback, log);
			server.SetRegister(100, unchecked((ushort)-5));  // INT -5
			// 100000 = 1 * 65536 + 0x86A0 (34464): the high word sits at the lower address.
			server.SetRegister(101, 1);                       // DINT 100000 = 0x000186A0
			server.SetRegister(102, 0x86A0);
			server.SetRegister(110, 0x504C);                  // "PLC"
			server.SetRegister(111, 0x4300);
			// 0xFFFF and 0xFFFE read as one signed 32-bit value, high word first, give -2.
			server.SetRegister(120, 0xFFFF);                  // Integer -2
			server.SetRegister(121, 0xFFFE);
			server.Start();
		}

		public void Dispose()
		{
			// DeviceConfigurationFileReplacesProjectDevices never calls Open, so screen can be
			// null here.
			screen?.Quit();
			server.Stop();
		}

		void Open(params string[] alsoShown)
		{
			// Each Text widget sits 320 px right of the previous one, is named <variable>Text and
			// shows @Var:<variable>; Text finds it by that name.
			string[] shown = Shown.Concat(alsoShown).ToArray();
			string texts = "";
			for (int i = 0; i < shown.Length; i++)
				texts += "<Text name=\"" + shown[i] + "Text\"><Float name=\"X\">" + (i * 320) + "</Float><Float name=\"Y\">100</Float>"
					+ "<Float name=\"Width\">300</Float><Float name=\"Height\">80</Float><Color name=\"Color\">0xFFFFFFFF</Color>"
					+ "<Float name=\"TextSize\">30</Float><String name=\"Value\">@Var:" + shown[i] + "</String></Text>";
			screen = TestApp.Open(new Dictionary<string, string> {
				{ "project.xml", string.Format(ProjectXml, server.Port) }, { "panels/main1.xml", string.Format(PanelXml, texts) } });
		}

		// The text the panel's Text widget bound to the variable shows.
		static string Text(string variable)
		{
			// Looks only at the panel's top-level views and reads TextView's private
			// textToDisplay; the result is null when no widget has the name.
			foreach (DisplayObjectView view in Global.Activity.currPanelView.childViews)
				if (view.coreStruct.Name == variable + "Text")
					return (string)typeof(TextView).GetField("textToDisplay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
			return null;
		}

		static string Value(string variable)
		{
			// Reads the project variable itself, so a test can tell a value that was read from one
			// that is shown.
			return Global.Project.Variables[variable].ValueAsString();
		}

		bool Logged(string line)
		{
			// Matching up to the line end keeps "modbus write 100 = 1" from also matching "modbus
			// write 100 = 1234".
			lock (log) return log.ToString().Contains(line + Environment.NewLine);
		}

		void WaitForPanel(string speed, string count, string label, string total)
		{
			TestApp.WaitFor(() => Text("Speed") == speed && Text("Count") == count && Text("Label") == label && Text("Total") == total);
		}

		[Fact]
		public void PanelShowsRegistersAndFollowsChanges()
		{
			Open();
			WaitForPanel("-5", "100000", "PLC", "-2");
			Assert.Equal("-2", Value("Total"));

			// Command's result is asserted true; "reg 102 34465" (0x86A1) makes Count 65536 +
			// 34465 = 100001.
			Assert.True(server.Command("reg 100 42"));
			Assert.True(server.Command("reg 102 34465"));
			server.SetRegister(110, 0x4F4B);   // "OK"
			server.SetRegister(111, 0);
			// Total becomes 0xFFFF0007, which as a signed 32-bit value is -65536 + 7 = -65529.
			server.SetRegister(121, 7);
			WaitForPanel("42", "100001", "OK", "-65529");
		}

		[Fact]
		public void TouchWritesRegisters()
		{
			Open();
			WaitForPanel("-5", "100000", "PLC", "-2");

			// The tap lands in SetSpeed; both the logged write and the shown 1234 are awaited.
			screen.Tap(200, 450);
			TestApp.WaitFor(() => Logged("modbus write 100 = 1234") && Text("Speed") == "1234");
			Assert.Equal(1234, server.GetRegister(100));

			// Incrementing 100000 writes the low word 102 = 34465 and the high word 101 = 1.
			screen.Tap(640, 450);
			TestApp.WaitFor(() => Logged("modbus write 102 = 34465") && Text("Count") == "100001");
			Assert.True(Logged("modbus write 101 = 1"));

			// A shorter text is padded with zero bytes to the variable's 8; it reads back as written.
			screen.Tap(1080, 450);
			// Waits for the last of the four registers, 113, before checking the first two; the
			// first character sits in the high byte of 110.
			TestApp.WaitFor(() => Logged("modbus write 113 = 0") && Value("Label") == "AB");
			Assert.Equal(0x4142, server.GetRegister(110));
			Assert.Equal(0, server.GetRegister(111));
			TestApp.WaitFor(() => Text("Label") == "AB");

			// An Integer is written as a DINT, high register first
			screen.Tap(200, 570);
			// 70000 = 1 * 65536 + 4464, so 120 gets 1 and 121 gets 4464.
			TestApp.WaitFor(() => Logged("modbus write 121 = 4464") && Text("Total") == "70000");
			Assert.True(Logged("modbus write 120 = 1"));
		}

		[Fact]
		public void DeviceReconnectsAfterServerRestart()
		{
			Open();
			WaitForPanel("-5", "100000", "PLC", "-2");

			server.Stop();
			// Set while stopped: the panel can show 7 only after the device reconnects and reads
			// again.
			server.SetRegister(100, 7);   // no client can read it until the server is back
			server.Start();
			server.SetRegister(120, 0);
			server.SetRegister(121, 9);
			TestApp.WaitFor(() => Text("Speed") == "7" && Text("Total") == "9");
			server.Command("reg 100 8");
			TestApp.WaitFor(() => Text("Speed") == "8");
		}

		[Fact]
		public void AddressThatIsNoNumberLeavesTheOthersRead()
		{
			// Bad (address D100) is read after the others each cycle, and its read throws
			Open("Bad");
			WaitForPanel("-5", "100000", "PLC", "-2");
			// Speed still updates, so the failing read of Bad does not stop the other reads of the
			// cycle.
			server.Command("reg 100 42");
			TestApp.WaitFor(() => Text("Speed") == "42");
		}

		[Fact]
		public void DeviceConfigurationFileReplacesProjectDevices()
		{
			// A unique folder, removed with its contents in finally.
			string folder = Path.Combine(Path.GetTempPath(), "modbus-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				// The project lists PLC (Modbus) and Panel2 (DataSharing); devices.xml lists PLC
				// on loopback, Panel3 and a Serial Printer; bad.xml has a <Devices> root instead
				// of <Array>.
				File.WriteAllText(folder + "/project.xml", @"<Project>
	<Array name=""Devices"">
		<Device name=""PLC""><String name=""Protocol"">Modbus</String><String name=""IPAddress"">10.0.0.9</String></Device>
		<Device name=""Panel2""><String name=""Protocol"">DataSharing</String><String name=""IPAddress"">10.0.0.8</String></Device>
	</Array>
</Project>");
				File.WriteAllText(folder + "/devices.xml", @"<Array>
	<Device name=""PLC""><String name=""Protocol"">Modbus</String><String name=""IPAddress"">127.0.0.1</String></Device>
	<Device name=""Panel3""><String name=""Protocol"">DataSharing</String><String name=""IPAddress"">127.0.0.2</String></Device>
	<Device name=""Printer""><String name=""Protocol"">Serial</String></Device>
</Array>");
				File.WriteAllText(folder + "/bad.xml", "<Devices></Devices>");
				TestApp.Start();
				Project project = new Project(folder + "/project.xml");

				// The wrong root gives null; from devices.xml only PLC and Panel3 come back, in
				// file order, as Modbus and DataSharing devices.
				Assert.Null(project.LoadDeviceConfigurationFromXML(folder + "/bad.xml"));
				Dictionary<string, HMI.Devices.Device> configured = project.LoadDeviceConfigurationFromXML(folder + "/devices.xml");
				Assert.Equal(new[] { "PLC", "Panel3" }, configured.Keys);
				Assert.IsType<ModbusMasterDevice>(configured["PLC"]);
				Assert.IsType<DataSharingDevice>(configured["Panel3"]);

				// The merged array keeps Panel2 first and puts the configured PLC's own struct,
				// with its loopback address, in place of the project's PLC; Panel3, absent from
				// the project, is not added.
				CoreArray devices = project.IntegrateDeviceConfiguration((CoreArray)project.coreStruct.GetMember("Devices"), configured);
				Assert.Equal(2, devices.Count);
				Assert.Equal("Panel2", devices[0].Name);
				Assert.Same(configured["PLC"].coreStruct, devices[1]);
				Assert.Equal("PLC", devices[1].Name);
				Assert.Equal("127.0.0.1", ((CoreStruct)devices[1]).GetMemberValue("IPAddress").ValueAsString());
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
