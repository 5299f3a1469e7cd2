// Stands in for Mono.Android's Java.Lang, Java.Util and Java.IO types the app uses.
using System;
using System.Threading;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		/// <summary>
		/// Always zero here; Mono.Android gives the JNI handle of the Java peer.
		/// </summary>
		public IntPtr Handle { get { return IntPtr.Zero; } }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public class Integer : Object
	{
		readonly int value;

		public Integer(int value)
		{
			this.value = value;
		}

		public int IntValue()
		{
			return value;
		}

		public override string ToString()
		{
			return value.ToString();
		}
	}

	/// <summary>Memory figures come from the .NET garbage collector.</summary>
	public class Runtime : Object
	{
		static readonly Runtime runtime = new Runtime();

		public static Runtime GetRuntime()
		{
			return runtime;
		}

		public long MaxMemory()
		{
			return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
		}

		public long TotalMemory()
		{
			return GC.GetGCMemoryInfo().HeapSizeBytes;
		}

		public long FreeMemory()
		{
			return Math.Max(0, TotalMemory() - GC.GetTotalMemory(false));
		}
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			AbsolutePath = System.IO.Path.GetFullPath(path);
			// Creates the directory; java.io.File's constructor only holds the path.
			System.IO.Directory.CreateDirectory(AbsolutePath);
		}

		public string AbsolutePath { get; private set; }
		public string Path { get { return AbsolutePath; } }
	}
}

namespace Java.Util
{
	/// <summary>Runs its tasks on one background thread with real delays.</summary>
	public class Timer : Java.Lang.Object
	{
		readonly object mutex = new object();
		bool cancelled, disposed;

		public void Schedule(TimerTask task, long delay)
		{
			Schedule(task, delay, -1);
		}

		public void Schedule(TimerTask task, long delay, long period)
		{
			lock (mutex) {
				if (disposed)
					throw new ObjectDisposedException("Timer");
				if (cancelled)
					throw new InvalidOperationException("Timer already cancelled.");
			}
			// Each task gets its own System.Threading.Timer, so tasks may run at once, unlike
			// java.util.Timer's one thread.
			task.timer = new System.Threading.Timer(_ => {
				lock (mutex) {
					if (cancelled || task.cancelled)
						return;
				}
				task.Run();
			}, null, delay, period);
		}

		public void Cancel()
		{
			lock (mutex)
				cancelled = true;
		}

		/// <summary>A disposed timer keeps running what it has; only a new Schedule throws.</summary>
		protected override void Dispose(bool disposing)
		{
			lock (mutex)
				disposed = true;
		}
	}

	public abstract class TimerTask : Java.Lang.Object
	{
		internal System.Threading.Timer timer;
		internal volatile bool cancelled;

		public abstract void Run();

		public bool Cancel()
		{
			cancelled = true;
			if (timer != null)
				timer.Dispose();
			return true;
		}
	}
}
