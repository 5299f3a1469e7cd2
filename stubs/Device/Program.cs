// Stands in for the Android device: creates the app's Application and the named activity, runs
// the UI thread, lays the window out at the screen size, and plays commands read from standard
// input (touches, typing, Back, waits, screenshots) against it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Device
{
	public class Screen
	{
		readonly int width, height;
		readonly Activity activity;
		readonly SortedDictionary<int, PointF> pointers = new SortedDictionary<int, PointF>();
		readonly long downTime = SystemClock.UptimeMillis();

		public Screen(Activity activity, int width, int height)
		{
			this.activity = activity;
			this.width = width;
			this.height = height;
		}

		/// <summary>Starts the UI thread; returns once its looper runs.</summary>
		public static void StartUiThread()
		{
			using (ManualResetEventSlim ready = new ManualResetEventSlim()) {
				new Thread(() => {
					Looper.PrepareMainLooper();
					ready.Set();
					Looper.Loop();
				}) { Name = "UI", IsBackground = true }.Start();
				ready.Wait();
			}
		}

		/// <summary>Creates the app's [Application] class and the activity, and runs their start on the UI thread.</summary>
		public static Screen Launch(string activityName, IDictionary<string, string> extras, int width, int height)
		{
			Resources.ScreenWidth = width;
			Resources.ScreenHeight = height;
			Assembly app = Resources.ResourceClass.Assembly;
			Type appType = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
			Type activityType = app.GetType(activityName, true);
			Activity activity = null;
			Looper.MainLooper.Invoke(() => {
				if (appType != null)
					((Application)Activator.CreateInstance(appType)).OnCreate();
				activity = (Activity)Activator.CreateInstance(activityType);
				activity.Intent = new Intent();
				foreach (KeyValuePair<string, string> extra in extras)
					activity.Intent.PutExtra(extra.Key, extra.Value);
			});
			Screen screen = new Screen(activity, width, height);
			Looper.MainLooper.Invoke(() => {
				activity.PerformCreate(null);
				activity.PerformStart();
				activity.PerformResume();
				screen.LayOut();
			});
			return screen;
		}

		public Activity Activity { get { return activity; } }

		void LayOut()
		{
			if (activity.ContentView != null)
				activity.ContentView.Layout(0, 0, width, height);
		}

		static Dialog TopDialog()
		{
			lock (Dialog.Shown)
				return Dialog.Shown.LastOrDefault();
		}

		/// <summary>A pointer goes down, moves or goes up at screen pixels; the event goes to the top dialog or the content.</summary>
		public void Touch(string kind, int id, float x, float y)
		{
			Looper.MainLooper.Invoke(() => {
				LayOut();
				MotionEventActions action;
				if (kind == "down") {
					pointers[id] = new PointF(x, y);
					action = pointers.Count == 1 ? MotionEventActions.Down : MotionEventActions.PointerDown;
				} else if (kind == "move") {
					pointers[id] = new PointF(x, y);
					action = MotionEventActions.Move;
				} else {
					pointers[id] = new PointF(x, y);
					action = pointers.Count == 1 ? MotionEventActions.Up : MotionEventActions.PointerUp;
				}
				int[] ids = pointers.Keys.ToArray();
				MotionEvent e = MotionEvent.Obtain(downTime, SystemClock.UptimeMillis(), action, Array.IndexOf(ids, id), ids,
					pointers.Values.Select(p => p.X).ToArray(), pointers.Values.Select(p => p.Y).ToArray());
				if (kind == "up")
					pointers.Remove(id);
				Dialog dialog = TopDialog();
				if (dialog != null) {
					e.OffsetLocation(-dialog.DecorView.Left, -dialog.DecorView.Top);
					dialog.DecorView.DispatchTouchEvent(e);
				} else if (activity.ContentView != null)
					activity.ContentView.DispatchTouchEvent(e);
			});
		}

		public void Tap(float x, float y)
		{
			Touch("down", 0, x, y);
			// The up event follows the down event with no time between them, whereas a finger on a
			// real screen stays down for some milliseconds.
			Touch("up", 0, x, y);
		}

		public void Type(string text)
		{
			Looper.MainLooper.Invoke(() => {
				// Unlike a keyboard on a real device, which inserts characters at the cursor one
				// at a time, this replaces the focused field's whole text at once; when no field
				// has focus, the text is dropped.
				if (EditText.Focused != null)
					EditText.Focused.Text = text;
			});
		}

		public void Back()
		{
			Looper.MainLooper.Invoke(() => {
				Dialog dialog = TopDialog();
				if (dialog != null)
					dialog.OnBackPressed();
				else
					activity.OnBackPressed();
			});
		}

		/// <summary>Draws the window and the dialogs above it into a bitmap.</summary>
		public Bitmap Draw()
		{
			Bitmap bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
			Looper.MainLooper.Invoke(() => {
				// A frame that asks to be drawn again while drawing (a view sizing itself) gets the next frame.
				for (int frame = 0; frame < 3; frame++) {
					View.WindowDirty = false;
					LayOut();
					Canvas canvas = new Canvas(bitmap);
					canvas.DrawColor(Color.White);
					if (activity.ContentView != null)
						activity.ContentView.Draw(canvas);
					Dialog[] dialogs;
					lock (Dialog.Shown)
						dialogs = Dialog.Shown.ToArray();
					foreach (Dialog dialog in dialogs) {
						canvas.DrawColor(Color.Argb(100, 0, 0, 0));
						dialog.DecorView.Draw(canvas);
					}
					// After three passes the bitmap is kept even if a view still asks to be drawn
					// again, whereas Android keeps redrawing on every invalidation.
					if (!View.WindowDirty)
						break;
				}
			});
			return bitmap;
		}

		public void Quit()
		{
			Looper.MainLooper.Invoke(() => {
				activity.PerformPause();
				activity.PerformDestroy();
			});
		}

		/// <summary>Runs one command line; false once the device should stop.</summary>
		public bool Run(string line)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return true;
			switch (words[0]) {
			case "down":
			case "move":
			case "up":
				Touch(words[0], int.Parse(words[1]), float.Parse(words[2]), float.Parse(words[3]));
				break;
			case "tap":
				Tap(float.Parse(words[1]), float.Parse(words[2]));
				break;
			case "type":
				Type(line.Trim().Substring(4).Trim());
				break;
			case "back":
				Back();
				break;
			case "wait":
				Thread.Sleep(int.Parse(words[1]));
				break;
			case "shot":
				Draw().SavePng(words[1]);
				Console.WriteLine("shot " + words[1]);
				break;
			case "quit":
				return false;
			default:
				Console.WriteLine("unknown command: " + words[0]);
				break;
			}
			return true;
		}
	}

	public static class Program
	{
		public static int Main(string[] args)
		{
			int width = 1280, height = 800, i = 0;
			Context.DataDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "hmi-device");
			for (; i < args.Length && args[i].StartsWith("--"); i += 2) {
				if (args[i] == "--screen") {
					string[] size = args[i + 1].Split('x');
					width = int.Parse(size[0]);
					height = int.Parse(size[1]);
				} else if (args[i] == "--data")
					Context.DataDirectory = System.IO.Path.GetFullPath(args[i + 1]);
			}
			if (i >= args.Length) {
				Console.Error.WriteLine("usage: Device [--screen WxH] [--data DIR] ACTIVITY [NAME=VALUE ...]");
				return 2;
			}
			Dictionary<string, string> extras = args.Skip(i + 1).Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(a => a[0], a => a.Length > 1 ? a[1] : "");
			Screen.StartUiThread();
			Screen screen = Screen.Launch(args[i], extras, width, height);
			screen.Activity.Finished += (s, e) => {
				Activity a = (Activity)s;
				string data = a.ResultData == null ? "" : string.Join(" ", a.ResultData.Extras.Select(x => x.Key + "=" + x.Value));
				Console.WriteLine("finished: result " + a.ResultCode + (data.Length > 0 ? " " + data : ""));
				Console.Out.Flush();
				// The whole process ends as soon as the launched activity finishes, whereas on
				// Android, finishing it returns to whatever was behind it.
				System.Environment.Exit(0);
			};
			string line;
			while ((line = Console.ReadLine()) != null) {
				try {
					if (!screen.Run(line))
						break;
				} catch (Exception e) {
					Console.WriteLine("error: " + e.GetBaseException().Message);
				}
			}
			screen.Quit();
			// The app's own worker threads (panel cache, schedulers) do not end the process.
			System.Environment.Exit(0);
			return 0;
		}
	}
}
