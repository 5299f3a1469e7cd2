/*
 * Opens a blank panel, with or without a DataSharing device "Press" on a loopback port, and reads
 * the shown AlertDialog by collecting the texts of its message views. A failed connection comes
 * from a port nobody listens on, a maximum-connections answer from a DataSharingServer with
 * InitStatus 6, and stateless notifications from the project's NotificationDB. Acknowledge taps
 * the dialog's button where it lies on screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Device;
using HMI.Utils;
using RemoteDevice;
using Xunit;

namespace HMI.Tests
{
	/// <summary>
	/// The alerts dialog on the device stand-in: DataSharing connection errors and stateless
	/// notifications, listed by NotifierDialog and acknowledged with its button.
	/// </summary>
	[Collection("Global")]
	public class NotificationTests : IDisposable
	{
		const string Panel = "<Panel><Color name=\"Color\">0xFF1E2A36</Color><Array name=\"Contents\"></Array></Panel>";

		Screen screen;
		DataSharingServer server;

		public void Dispose()
		{
			screen?.Quit();
			server?.Stop();
		}

		void Open(int port)
		{
			// Port 0 leaves the project with no devices at all.
			string devices = port == 0 ? "" : "<Array name=\"Devices\"><Device name=\"Press\"><String name=\"Protocol\">DataSharing</String>"
				+ "<String name=\"IPAddress\">127.0.0.1</String><Int name=\"Port\">" + port + "</Int></Device></Array>";
			screen = TestApp.Open(new Dictionary<string, string> {
				{ "project.xml", "<Project Version=\"3\"><String name=\"FirstPanel\">main1</String><Int name=\"ScreenWidth\">1280</Int>"
					+ "<Int name=\"ScreenHeight\">800</Int>" + devices + "</Project>" },
				{ "panels/main1.xml", Panel } });
		}

		/// <summary>
		/// Binds a free port and releases it at once, so connecting to it fails.
		/// </summary>
		static int ClosedPort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		static AlertDialog Alerts()
		{
			// Locked while searching; gives the first AlertDialog still showing, or null.
			lock (Dialog.Shown)
				return Dialog.Shown.OfType<AlertDialog>().FirstOrDefault(d => d.IsShowing);
		}

		// The rows' message texts of the shown alerts dialog.
		static string[] Messages()
		{
			List<string> texts = new List<string>();
			AlertDialog dialog = Alerts();
			if (dialog != null)
				Collect(dialog.DecorView, texts);
			return texts.ToArray();
		}

		static void Collect(View view, List<string> texts)
		{
			// Depth first, so the messages come in view-tree order.
			if (view.Id == Resource.Id.mMessageTextView)
				texts.Add(((TextView)view).Text);
			ViewGroup group = view as ViewGroup;
			for (int i = 0; group != null && i < group.ChildCount; i++)
				Collect(group.GetChildAt(i), texts);
		}

		// Taps the dialog's Acknowledge button where it lies on the screen.
		void Acknowledge()
		{
			// Starts 20 px in so the tap falls inside the button; GetButton(-1) is the positive
			// button, and its offsets are summed up its parents on the UI thread.
			int x = 20, y = 20;
			TestApp.OnUi(() => {
				for (View v = Alerts().GetButton(-1); v != null; v = v.Parent as View) { x += v.Left; y += v.Top; }
			});
			screen.Tap(x, y);
		}

		[Fact]
		public void ConnectionFailureShowsUntilAcknowledged()
		{
			Open(ClosedPort());
			// Exactly one row, naming the device and where it tried to connect.
			TestApp.WaitFor(() => Messages().SequenceEqual(new[] { "Press: cannot connect to 127.0.0.1" }), 8000);
			// The dialog lies over the dimmed panel.
			Bitmap shot = screen.Draw();
			Assert.Equal(Color.White.ToArgb(), shot.GetPixel(640, 400));
			Assert.InRange(Color.GetRedComponent(shot.GetPixel(100, 700)), 10, 30);

			Acknowledge();
			TestApp.WaitFor(() => Alerts() == null);
			// The device keeps failing the same way: the dialog stays closed.
			System.Threading.Thread.Sleep(4500);
			Assert.Null(Alerts());
		}

		[Fact]
		public void MaximumConnectionsAnswerShowsItsMessage()
		{
			// Port 0 picks a free port, which Open passes to the project.
			server = new DataSharingServer(0, TextWriter.Null) { InitStatus = 6 };
			server.Start();
			Open(server.Port);
			TestApp.WaitFor(() => Messages().SequenceEqual(new[] { "Press: the device has reached its maximum number of connections" }), 8000);
		}

		[Fact]
		public void StatelessNotificationShowsOnceUntilAcknowledged()
		{
			Open(0);
			Global.Project.NotificationDB.CreateStatelessNotification("Filter needs cleaning");
			TestApp.WaitFor(() => Messages().SequenceEqual(new[] { "Filter needs cleaning" }));
			Acknowledge();
			TestApp.WaitFor(() => Alerts() == null);
			// Acknowledging also removes it from the current notifications; after the sleep it has
			// not come back.
			Assert.Empty(Global.Project.NotificationDB.GetCurrentNotifications());
			System.Threading.Thread.Sleep(2500);
			Assert.Null(Alerts());

			// Back acknowledges the same way and closes the dialog at once.
			Global.Project.NotificationDB.CreateStatelessNotification("Door open");
			TestApp.WaitFor(() => Messages().SequenceEqual(new[] { "Door open" }));
			// Checked without WaitFor, so the dialog must be gone by the time Back returns.
			screen.Back();
			Assert.Null(Alerts());
			Assert.Empty(Global.Project.NotificationDB.GetCurrentNotifications());
		}
	}
}
