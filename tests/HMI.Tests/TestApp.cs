using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Device;
using HMI.Activities;
using HMI.Utils;

namespace HMI.Tests
{
	/// <summary>
	/// The program-wide state the application sets before its activity starts: the application
	/// (Global.Context, Assets, Platform) and an activity for the panels to live in.
	/// </summary>
	public static class TestApp
	{
		static readonly object gate = new object();
		static int launches;

		public static void Start()
		{
			lock (gate)
			{
				if (Looper.MainLooper == null)
					Screen.StartUiThread();
				if (!(Application.Current is TabletHMIApplication))
					new TabletHMIApplication().OnCreate();
				Global.Context = Application.Current;
				if (Global.Activity == null)
					Global.Activity = new HMIActivity();
				Global.ScreenScale = 1;
			}
		}

		/// <summary>
		/// Zips the project files (path in the project folder, text) into an app asset and starts
		/// HMIActivity on it as the demo start does, waiting until its first panel shows.
		/// </summary>
		public static Screen Open(IDictionary<string, string> files, int width = 1280, int height = 800, bool waitForPanel = true, string urlDataPath = null)
		{
			Start();
			string name = "test" + System.Environment.ProcessId + "-" + Interlocked.Increment(ref launches);
			Zip(Path.Combine(AssetManager.Root, name + ".mp3"), files);
			Dictionary<string, string> extras = new Dictionary<string, string> {
				{ "Demo", "true" }, { "ProjectZip", name }, { "DeviceUuid", Guid.NewGuid().ToString() },
				{ "ApplicationUuid", name }, { "DeviceDirectoryName", name }, { "Version", "3" }, { "Timestamp", "1" } };
			if (urlDataPath != null)
				extras["UrlDataPath"] = urlDataPath;
			Screen screen = Launch(extras, width, height);
			if (waitForPanel)
				WaitFor(() => Global.Activity.currPanelView != null);
			return screen;
		}

		/// <summary>Starts HMIActivity with these Intent extras, as the device stand-in does.</summary>
		public static Screen Launch(IDictionary<string, string> extras, int width = 1280, int height = 800)
		{
			Start();
			lock (Dialog.Shown)
				Dialog.Shown.Clear();
			// As in a new process: project.xml's references do not resolve against an earlier test's project
			Global.Project = null;
			return Screen.Launch("HMI.Activities.HMIActivity", extras, width, height);
		}

		/// <summary>Writes a zip of the project files (path in the project folder, text).</summary>
		public static void Zip(string zip, IDictionary<string, string> files)
		{
			if (File.Exists(zip))
				File.Delete(zip);
			using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
				foreach (KeyValuePair<string, string> file in files)
					using (StreamWriter w = new StreamWriter(archive.CreateEntry(file.Key).Open()))
						w.Write(file.Value);
		}

		/// <summary>Waits (at most a few seconds) until the condition, read on the UI thread, holds.</summary>
		public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			while (DateTime.Now < end) {
				bool ok = false;
				Looper.MainLooper.Invoke(() => ok = condition());
				if (ok)
					return true;
				Thread.Sleep(20);
			}
			throw new TimeoutException("condition not met");
		}

		/// <summary>Runs the action on the UI thread.</summary>
		public static void OnUi(Action action)
		{
			Looper.MainLooper.Invoke(action);
		}
	}
}
