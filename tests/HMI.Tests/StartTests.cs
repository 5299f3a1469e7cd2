/*
 * Runs the app's start path end to end through TestApp, and checks a few pieces behind it. A zip
 * served over local HTTP is downloaded into a per-device cache. It is reopened from that cache
 * once the server is gone, downloaded again when the timestamp changes, and a zip the server lacks
 * finishes the activity. PanelCacheManager is also driven directly with a failing panel and with
 * overlapping requests. Loaded project files and Util.Extract are checked for files left open and
 * for zip entries that escape the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Device;
using HMI.Utils;
using HMI.Views;
using RemoteDevice;
using Xunit;

namespace HMI.Tests
{
	/// <summary>
	/// The start: HMIActivity downloads the project the Intent names into the cache, opens it and
	/// shows its first panel.
	/// </summary>
	[Collection("Global")]
	public class StartTests
	{
		/// <summary>
		/// main1 fills the 800 x 600 screen with the given colour and holds no contents, so the
		/// pixel at the screen's middle reads back exactly that colour.
		/// </summary>
		static Dictionary<string, string> Project(string color)
		{
			return new Dictionary<string, string> {
				{ "project.xml", "<Project Version=\"3\"><String name=\"FirstPanel\">main1</String><Int name=\"ScreenWidth\">800</Int><Int name=\"ScreenHeight\">600</Int></Project>" },
				{ "panels/main1.xml", "<Panel><Color name=\"Color\">" + color + "</Color><Array name=\"Contents\"></Array></Panel>" },
			};
		}

		/// <summary>
		/// DeviceDirectoryName is built from uuid, so starts with the same uuid share one cache
		/// folder. The Screen is quit in finally, so a WaitFor timeout still leaves no launch
		/// behind for the next start.
		/// </summary>
		static uint Start(string zip, string timestamp, int port, string uuid)
		{
			Screen screen = TestApp.Launch(new Dictionary<string, string> {
				{ "HostString", "127.0.0.1" }, { "HttpPort", port.ToString() }, { "ProjectZip", zip }, { "DeviceUuid", uuid },
				{ "ApplicationUuid", "app" }, { "DeviceDirectoryName", "dev" + uuid }, { "Version", "3" }, { "Timestamp", timestamp } });
			try {
				// WaitFor throws TimeoutException after its default 5 s if neither a panel shows
				// nor the activity finishes.
				TestApp.WaitFor(() => Global.Activity.currPanelView != null || Global.Activity.IsFinishing);
				// (400, 300) is the middle of the 800 x 600 screen. Returning 0 for a finished
				// activity cannot be mistaken for a shown colour, because every colour used here
				// has alpha 0xFF.
				return Global.Activity.IsFinishing ? 0 : (uint)screen.Draw().GetPixel(400, 300);
			} finally {
				screen.Quit();
			}
		}

		[Fact]
		public void DownloadsIntoTheCacheOpensFromItAndDownloadsAgainWhenChanged()
		{
			// A unique folder per run, so the served p.zip never meets another test's file.
			string folder = Path.Combine(Path.GetTempPath(), "hmi-served-" + Guid.NewGuid());
			Directory.CreateDirectory(folder);
			string uuid = Guid.NewGuid().ToString();
			TestApp.Zip(Path.Combine(folder, "p.zip"), Project("0xFF112233"));
			HttpFileServer server = new HttpFileServer(folder, 0);
			server.Start();
			// The bound port is kept so the restarted server and every later start use the same
			// host and port.
			int port = server.Port;
			// Timestamp "1" with an empty cache, so this colour can only come from a download.
			Assert.Equal(0xFF112233u, Start("p.zip", "1", port, uuid));

			// With the server gone the same start opens the cached copy.
			server.Stop();
			Assert.Equal(0xFF112233u, Start("p.zip", "1", port, uuid));

			// A changed timestamp downloads the project again.
			server = new HttpFileServer(folder, port);
			server.Start();
			TestApp.Zip(Path.Combine(folder, "p.zip"), Project("0xFF445566"));
			// Seeing 0xFF445566 rather than the cached 0xFF112233 proves the changed timestamp
			// forced a fresh download.
			Assert.Equal(0xFF445566u, Start("p.zip", "2", port, uuid));

			// A zip the server does not have ends the activity.
			Assert.Equal(0u, Start("missing.zip", "1", port, Guid.NewGuid().ToString()));
			server.Stop();
		}

		// main1, main2, a panel that fails to build (its Contents is no array) and one slow to build
		static Screen OpenForCache()
		{
			Dictionary<string, string> files = Project("0xFF000000");
			// main2 takes the plain black panel before main1 is replaced.
			files["panels/main2.xml"] = files["panels/main1.xml"];
			// main1's button links to bad1, which gives the app's preloading a linked panel that
			// fails.
			files["panels/main1.xml"] = "<Panel><Array name=\"Contents\">"
				+ TouchTests.Button("Go", 0, "<ChangePanelAction name=\"g\"><String name=\"PanelName\">bad1</String></ChangePanelAction>") + "</Array></Panel>";
			// Contents is a String here, not an Array, so building bad1 fails.
			files["panels/bad1.xml"] = "<Panel><String name=\"Contents\">none</String></Panel>";
			string rects = "";
			// 1500 small rectangles, 40 to a row on a 20 px grid; for example, i = 85 gives X = 5
			// * 20 = 100 and Y = 2 * 20 = 40. The sheer count makes slow1 slow to build.
			for (int i = 0; i < 1500; i++)
				rects += "<Rectangle name=\"R" + i + "\"><Float name=\"X\">" + i % 40 * 20 + "</Float><Float name=\"Y\">" + i / 40 * 20 + "</Float><Float name=\"Width\">10</Float><Float name=\"Height\">10</Float></Rectangle>";
			files["panels/slow1.xml"] = "<Panel><Array name=\"Contents\">" + rects + "</Array></Panel>";
			return TestApp.Open(files);
		}

		static PanelCacheManager<PanelView>.CurrentPanelNotificationHandler Record(List<string> shown, string request)
		{
			// Records "request:panel" or "request:null" when no panel came back. The list is
			// locked because the tests read it under the same lock while the cache reports in.
			return pv => { lock (shown) shown.Add(request + ":" + (pv == null ? "null" : pv.coreStruct.Name)); };
		}

		[Fact]
		public void PanelCacheGetsPastAFailingPanelAndReportsEachPanelToItsOwnRequest()
		{
			Screen screen = OpenForCache();
			PanelCacheManager<PanelView> cache = new PanelCacheManager<PanelView>();
			List<string> shown = new List<string>();
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			try {
				// The app's preloading tries the failing panel that main1 links to again only after a wait
				Console.SetOut(TextWriter.Synchronized(log));
				// Console output is captured for one second of the app's own preloading after the
				// open.
				Thread.Sleep(1000);
				// The console is restored before the assertion, so a failing test still prints
				// normally.
				Console.SetOut(console);
				// Split yields one more piece than there are matches, so 2..6 means the log shows
				// PRECACHING 1 to 5 times in that second.
				Assert.InRange(log.ToString().Split("ThreadState.PRECACHING").Length, 2, 6);

				// Even a panel that cannot be built must answer its handler, here with null.
				cache.SetCurrentPanel("bad1", Record(shown, "bad"));
				TestApp.WaitFor(() => { lock (shown) return shown.Contains("bad:null"); });
				// The SetInitialPanel path with true must report the same failure as null.
				cache.SetInitialPanel("bad1", true, Record(shown, "bulk"));
				TestApp.WaitFor(() => { lock (shown) return shown.Contains("bulk:null"); });

				// A second request while the first panel is still loading: its handler hears of its own panel only
				cache.SetCurrentPanel("slow1", Record(shown, "first"));
				// The 50 ms pause lets the slow1 build get under way before the second request
				// arrives.
				Thread.Sleep(50);
				cache.SetCurrentPanel("main2", Record(shown, "second"));
				TestApp.WaitFor(() => { lock (shown) return shown.Contains("second:main2"); });
				// The extra 500 ms gives a late slow1 result time to reach the wrong handler, if
				// it were going to.
				Thread.Sleep(500);
				lock (shown)
					Assert.DoesNotContain("second:slow1", shown);

				// Disposing after the cache thread has stopped
				cache.StopCacheThread();
				// Gives the stopped cache thread time to wind down, so the Dispose in finally acts
				// on a stopped cache.
				Thread.Sleep(500);
			} finally {
				cache.Dispose();
				screen.Quit();
			}
		}

		[Fact]
		public void OpeningTheProjectAndAPanelLeavesNoFileOpen()
		{
			Screen screen = TestApp.Open(Project("0xFF000000"));
			try {
				Global.Project.LoadPanel("main1");
				// An exclusive read-write open throws IOException if loading left project.xml or
				// main1.xml held open.
				foreach (string file in new[] { "project.xml", "panels/main1.xml" })
					using (new FileStream(Path.Combine(Global.Project.GetProjectPath(), file), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
			} finally {
				screen.Quit();
			}
		}

		[Fact]
		public void ExtractUnzipsIntoTheProjectFolderAndRefusesEntriesOutsideIt()
		{
			// Sets the app-wide Global state before Util is used.
			TestApp.Start();
			string zip = Path.Combine(Path.GetTempPath(), "hmi-extract-" + Guid.NewGuid() + ".zip");
			TestApp.Zip(zip, Project("0xFF000000"));
			// Extract unpacks into the project folder under dev/proj, as the next check shows.
			Assert.True(Util.Extract(zip, "dev", "proj"));
			Assert.True(File.Exists(Util.GetProjectFolder() + "/dev/proj/panels/main1.xml"));
			// The zip itself must also be released after extracting.
			using (new FileStream(zip, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }

			// A "../" entry would land outside dev/proj.
			TestApp.Zip(zip, new Dictionary<string, string> { { "../escape.xml", "x" } });
			Assert.False(Util.Extract(zip, "dev", "proj"));
			// The refused extract leaves no dev/proj folder, not even the one the first extract
			// made.
			Assert.False(Directory.Exists(Util.GetProjectFolder() + "/dev/proj"));
			// A zip that does not exist gives false rather than an exception.
			Assert.False(Util.Extract(zip + ".none", "dev", "proj"));
		}
	}
}
