// Stands in for Mono.Android's Android.OS and Android.Runtime types the app uses.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	/// <summary>
	/// The UI thread: one looper whose queue runs posted actions in time order. The device
	/// stand-in (or a test) runs it with PrepareMainLooper and Loop.
	/// </summary>
	public class Looper : Java.Lang.Object
	{
		static Looper main;
		readonly List<KeyValuePair<DateTime, Action>> queue = new List<KeyValuePair<DateTime, Action>>();
		Thread thread;
		bool quit;

		public static Looper MainLooper { get { return main; } }

		public static void PrepareMainLooper()
		{
			main = new Looper { thread = Thread.CurrentThread };
		}

		public Thread Thread { get { return thread; } }

		public bool IsCurrentThread { get { return thread == System.Threading.Thread.CurrentThread; } }

		public static void Loop()
		{
			Looper l = main;
			while (true) {
				Action next = null;
				lock (l.queue) {
					while (next == null) {
						if (l.quit)
							return;
						if (l.queue.Count > 0 && l.queue[0].Key <= DateTime.Now) {
							next = l.queue[0].Value;
							l.queue.RemoveAt(0);
						} else {
							int wait = l.queue.Count > 0 ? Math.Max(1, (int)(l.queue[0].Key - DateTime.Now).TotalMilliseconds) : 1000;
							Monitor.Wait(l.queue, wait);
						}
					}
				}
				// An exception from an action is printed and the loop goes on; on Android it would
				// end the app.
				try {
					next();
				} catch (Exception e) {
					Console.Error.WriteLine("UI thread: " + e);
				}
			}
		}

		public void Quit()
		{
			lock (queue) {
				quit = true;
				Monitor.PulseAll(queue);
			}
		}

		internal void Enqueue(Action action, long delayMillis)
		{
			DateTime due = DateTime.Now.AddMilliseconds(delayMillis);
			lock (queue) {
				int i = queue.Count;
				while (i > 0 && queue[i - 1].Key > due)
					i--;
				queue.Insert(i, new KeyValuePair<DateTime, Action>(due, action));
				Monitor.PulseAll(queue);
			}
		}

		/// <summary>Runs the action on the UI thread and waits for it (at once when already on it).</summary>
		public void Invoke(Action action)
		{
			if (IsCurrentThread) {
				action();
				return;
			}
			Exception error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim()) {
				Enqueue(() => {
					try { action(); } catch (Exception e) { error = e; } finally { done.Set(); }
				}, 0);
				done.Wait();
			}
			if (error != null)
				throw new AggregateException(error);
		}
	}

	public class Handler : Java.Lang.Object
	{
		readonly Looper looper;

		/// <summary>
		/// Uses the main looper; Android's parameterless Handler takes the calling thread's looper
		/// and throws on a thread without one.
		/// </summary>
		public Handler() : this(Looper.MainLooper)
		{
		}

		public Handler(Looper looper)
		{
			this.looper = looper;
		}

		public bool Post(Action action)
		{
			return PostDelayed(action, 0);
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			(looper ?? Looper.MainLooper).Enqueue(action, delayMillis);
			return true;
		}
	}

	public static class SystemClock
	{
		public static long UptimeMillis()
		{
			return System.Environment.TickCount64;
		}
	}

	public class Bundle : Java.Lang.Object
	{
	}

	public static class Environment
	{
		public const string MediaMounted = "mounted";
		public const string MediaMountedReadOnly = "mounted_ro";
		/// <summary>
		/// Always reports mounted, whatever the storage.
		/// </summary>
		public static string ExternalStorageState { get { return MediaMounted; } }
	}

	/// <summary>Free space of the volume holding a folder.</summary>
	public class StatFs : Java.Lang.Object
	{
		readonly System.IO.DriveInfo drive;

		public StatFs(string path)
		{
			drive = new System.IO.DriveInfo(System.IO.Path.GetFullPath(path));
		}

		/// <summary>
		/// A fixed 4096, not the file system's block size as on Android, so AvailableBlocks is free
		/// bytes divided by 4096.
		/// </summary>
		public int BlockSize { get { return 4096; } }
		public long AvailableBlocks { get { return drive.AvailableFreeSpace / BlockSize; } }
	}

	public static class StreamExtensions
	{
		/// <summary>True while a read may still give bytes.</summary>
		public static bool IsDataAvailable(this System.IO.Stream stream)
		{
			return !stream.CanSeek || stream.Position < stream.Length;
		}
	}

	public class Vibrator : Java.Lang.Object
	{
		public void Vibrate(long milliseconds)
		{
			Console.WriteLine("Vibrator: vibrate " + milliseconds + " ms");
		}
	}
}

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public static class ResourceIdManager
	{
		public static void UpdateIdValues()
		{
		}
	}

}
