/*
 * Keeps a disk cache of downloaded project archives, with one record per application key held in a
 * dictionary that is persisted with BinaryFormatter. CheckCacheStatus compares a record, and the
 * extracted project.xml on disk, with the application's current timestamp. CleanCache deletes
 * stale folders and raises CacheRemoved. CacheDownloader fetches the zip either from the server or
 * from a bundled asset into a temp file, checks free space, extracts it into a per-version folder,
 * and then stores a new record. The shared dictionary is locked during every access, and Save
 * writes it back after each change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using Ionic.Zip;
using System.Net;
using Android.Content;
using System.Runtime.Serialization.Formatters.Binary;

namespace HMI.Utils
{
	public static class ProjectCacheManager
	{
		/// <summary>
		/// Static initializers run in textual order, so this path is set before Load runs on the
		/// next line.
		/// </summary>
		static readonly string cacheListPath = Util.GetProjectFolder () + "cache.bin";
		static Dictionary<string, ProjectCacheRecord> projectCache = Load ();

		static event Action<string> _cacheRemoved = null;

		private static object eventMutex = new object();
		public static event Action<string> CacheRemoved {
			add { lock (eventMutex) { _cacheRemoved += value; } }
			remove { lock (eventMutex) { _cacheRemoved -= value; } }
		}
		/// <summary>
		/// Handlers run while eventMutex is held, so a handler that subscribes or unsubscribes from
		/// another thread waits until the raise finishes.
		/// </summary>
		private static void OnCacheRemoved(string key)
		{
			lock (eventMutex) {
				if (_cacheRemoved != null)
					_cacheRemoved (key);
			}
		}

		#region CacheStatus
		/// <summary>
		/// Checks are ordered. An empty DeviceUuid wins first. With no record, the folder is wiped
		/// but no record needs removing. With a record but no project.xml, both the folder and the
		/// record are dropped. Only an intact cache reaches the timestamp comparison.
		/// </summary>
		public static CacheStatus CheckCacheStatus (AirPlusApplication app)
		{
			if (app.DeviceUuid == Guid.Empty)
				return CacheStatus.UnvalidatedApplication;

			ProjectCacheRecord rec;
			if (!projectCache.TryGetValue (app.UniqueKey, out rec)) {
				CleanCache (app, false);
				return CacheStatus.NoCacheAvailable;
			}
            if (!File.Exists(Path.Combine(Util.GetProjectFolder (app), app.Version.ToString ()) + "/project.xml"))
            {
				CleanCache (app, updateRecord: true);
				return CacheStatus.NoCacheAvailable;
			}

			// rec.Timestamp reads the App stored in the record, so this compares the stored
			// timestamp against the caller's current one.
			if (app.Timestamp != rec.Timestamp)
				return CacheStatus.Outdated;
			return CacheStatus.Available;
		}

		/// <summary>
		/// A failure while emptying the folder is only logged. The record is still removed, and
		/// CacheRemoved fires only when a record actually existed.
		/// </summary>
		public static void CleanCache (AirPlusApplication app, bool updateRecord = true)
		{
            var cacheFolder = Path.Combine(Util.GetProjectFolder (app), app.Version.ToString ());
			if (Directory.Exists (cacheFolder)) {
				try {
					Util.EmptyFolder (new DirectoryInfo (cacheFolder));
				}
				catch (Exception ex) {
					Trace.Debug ("Cleaning Cache Error: " + ex);
				}
			}

			if (updateRecord) {
				bool changed = false;
				lock (projectCache) {
					if (projectCache.ContainsKey (app.UniqueKey)) {
						changed = true;
						projectCache.Remove (app.UniqueKey);
						Save ();
					}
				}
				// The event is raised after the projectCache lock is released, so handlers can
				// call GetCacheList without nesting locks.
				if (changed)
					OnCacheRemoved (app.UniqueKey);
			}
		}
		#endregion CacheStatus


		#region List
		/// <summary>
		/// When the record file is missing, unreadable or not a dictionary, the whole project
		/// folder is deleted and recreated. This keeps leftover extracted folders from existing
		/// without records.
		/// </summary>
		static Dictionary<string, ProjectCacheRecord> Load ()
		{
			if (File.Exists (cacheListPath))
			{
				try {
					using (Stream s = File.OpenRead(cacheListPath)) {
						var dict = new BinaryFormatter().Deserialize(s) as Dictionary<string, ProjectCacheRecord>;
						s.Close();
						if (dict != null) return dict;
					}
				}
				catch (Exception e) {
					Trace.Debug("Failed to load cache DB: " + e.Message);
				}
			}

			try {
				Directory.Delete(Util.GetProjectFolder(), recursive: true);
			}
			catch { }
			try {
				Directory.CreateDirectory(Util.GetProjectFolder());
			}
			catch { }

			return new Dictionary<string, ProjectCacheRecord> ();
		}

		/// <summary>
		/// Rewrites the whole dictionary each time. Write errors are logged and swallowed, so the
		/// in-memory records can differ from disk until the next successful save.
		/// </summary>
		private static void Save ()
		{
			lock (projectCache) {
				try {
					Directory.CreateDirectory (Util.GetProjectFolder ());
					using (Stream s = File.Create(cacheListPath)) {
						new BinaryFormatter().Serialize(s, projectCache);
						s.Close();
					}
				}
				catch (Exception e) {
					Trace.Debug("Failed to save cache DB: " + e.Message);
				}
			}
		}

		/// <summary>
		/// Returns a snapshot copy, so callers can iterate it while downloads change the
		/// dictionary.
		/// </summary>
		public static List<ProjectCacheRecord> GetCacheList ()
		{
			lock (projectCache) {
				return projectCache.Values.ToList ();
			}
		}
		#endregion List

		public static CacheDownloader GetDownloaderInstance (AirPlusApplication app, string authHeader = null)
		{
			return new CacheDownloader (app, authHeader);
		}
		#region private class CacheDownloader

		/// <summary>
		/// Each instance serves one application. Cancel may come from another thread, so the
		/// volatile flag plus sleepEvent let it stop a waiting download.
		/// </summary>
		public class CacheDownloader
		{
			private AirPlusApplication app;
			private string authHeader;
			public CacheDownloader (AirPlusApplication app, string authHeader)
			{
				this.app = app;
				this.authHeader = authHeader;
			}

			private volatile bool canceled;

			private const int TOTAL_PERCENT = 100;
			private const int HALF_TOTAL_PERCENT = 50;

			private object eventMutex = new object();
			private void OnSyncProgressUpdate(SyncProgressEventArgs args)
			{
				lock(eventMutex) {
					if (SyncProgressUpdate != null) {
						SyncProgressUpdate (args);
					};
				}
			}
			public event Action<SyncProgressEventArgs> SyncProgressUpdate;

			private void OnProgressUpdate (ProgressEventArgs args)
			{
				lock(eventMutex) {
					if (ProgressUpdate != null) {
						ProgressUpdate (args);
					}
				}
			}
			public event Action<ProgressEventArgs> ProgressUpdate;

			/// <summary>
			/// Progress is reported as percent. Download events raise it by one per event up to 50,
			/// and extraction pushes it from 50 up to 100. Once the old cache is cleared,
			/// cacheChanged makes the finally block save even if extraction later fails.
			/// </summary>
			public SyncResultStatus StartDownload ()
			{
				int percentCurent = 0;
				SyncResultStatus retVal = SyncResultStatus.DownloadFail;
				string tempFile = Util.GetProjectFolder () + "/temp.bin";
				bool cacheChanged = false;
				try
				{
					if (!CheckFreeSpace ())
						return SyncResultStatus.InsufficientFreeSpace;

					Directory.CreateDirectory (Util.GetProjectFolder ());

					// Blocks on sleepEvent until the completion handler or Cancel sets it. retVal
					// is written by the completion handler before the event is set.
					using (NoKeepAliveWebClient wc = new NoKeepAliveWebClient ()) {
						if (authHeader != null)
							wc.Headers[HttpRequestHeader.Authorization] = authHeader;
						wc.DownloadProgressChanged += (o, e) => {
							// Counts events rather than bytes. For example, 80 progress events
							// leave the bar at 50.
							if (++percentCurent > HALF_TOTAL_PERCENT)
								percentCurent = HALF_TOTAL_PERCENT;
							OnProgressUpdate (new ProgressEventArgs (percentCurent, TOTAL_PERCENT));
						};
						wc.DownloadFileCompleted += (o, e) => {
							if (e.Cancelled)
								retVal = SyncResultStatus.Canceled;
							else if (e.Error != null) {
								retVal = SyncResultStatus.DownloadFail;
								Trace.Debug (e.Error.Message);
							}
							else
								retVal = SyncResultStatus.OK;

							sleepEvent.Set ();
						};
						wc.DownloadFileAsync (new Uri (Util.GetServerUrl (app, app.ProjectZip)), tempFile);

						sleepEvent.WaitOne ();
						if (canceled) {
							wc.CancelAsync ();
							return SyncResultStatus.Canceled;
						}
					}

					if (retVal != SyncResultStatus.OK)
						return retVal;

					OnSyncProgressUpdate (new SyncProgressEventArgs (SyncProgressStatus.Extracting));

					// From here on, an exception is reported as ExtractFail instead of
					// DownloadFail.
					retVal = SyncResultStatus.ExtractFail;
					string destFolder = Util.GetProjectFolder (app);
					string cacheFolder = Path.Combine (destFolder, app.Version.ToString ());
					// Removes the existing record before extracting, so a failed extraction leaves
					// no record pointing at a partial folder.
					cacheChanged = Clear (destFolder);
					app.Status = CacheStatus.NoCacheAvailable;

					long totalExtractSize = -1;
					using (ZipFile zip = ZipFile.Read (tempFile)) {
						totalExtractSize = zip.Entries.Sum (z => z.UncompressedSize);
						long freeSpace = GetFreeSpace ();
						// A free-space value of -1 skips the check. Otherwise the uncompressed
						// total plus 100 KB must fit. For example, 20 MB of entries needs at least
						// 20 MB + 102400 bytes free.
						if (freeSpace > -1 && freeSpace < totalExtractSize + (100/*KB*/*1024/*B*/))
							return SyncResultStatus.InsufficientFreeSpace;
						zip.ExtractProgress += (o, e) => {
							// Sets the bar to the 50 floor first, so extraction never shows less
							// than the download phase. Each later event adds one, up to 100.
							if (percentCurent < HALF_TOTAL_PERCENT)
								percentCurent = HALF_TOTAL_PERCENT;
							if (++percentCurent > TOTAL_PERCENT)
								percentCurent = TOTAL_PERCENT;
							OnProgressUpdate (new ProgressEventArgs (percentCurent, TOTAL_PERCENT));
						};
						ExtractWithinFolder (zip, cacheFolder);
					}
					lock (projectCache) { projectCache [app.UniqueKey] = new ProjectCacheRecord (app, totalExtractSize); }
					cacheChanged = true;
					app.Status = CacheStatus.Available;
					return SyncResultStatus.OK;
				}
				catch (Exception ex) {
					Trace.Debug (ex.Message);
					return retVal;
				}
				finally {
					if (cacheChanged)
						Save ();
				}
			}

			/// <summary>
			/// Same flow as StartDownload, but the archive comes from an app asset named ProjectZip
			/// plus ".mp3". It is copied to the temp file in 4 KB chunks.
			/// </summary>
			public SyncResultStatus StartDemoDownload ()
			{
				int percentCurent = 0;
				SyncResultStatus retVal = SyncResultStatus.DownloadFail;
				string tempFile = Util.GetProjectFolder () + "/temp.bin";
				bool cacheChanged = false;

				try {
					long totalExtractSize = -1;
					long packageSize = -1;
					int requestSize = 4096;
					{
						// The asset's file-descriptor length gives the package size for the
						// free-space check below.
						using (var assetDescriptor = Global.Context.Assets.OpenFd (app.ProjectZip + ".mp3"))
							packageSize = assetDescriptor.Length;
					}

					using (Stream inFs = Global.Context.Assets.Open (app.ProjectZip + ".mp3")) {
						long freeSpace = GetFreeSpace ();
						long totalProcessedByteSize = 0;
						// Requires three times the package size plus 100 KB, matching the margin
						// CheckFreeSpace applies to server downloads.
						if (freeSpace > 1 && freeSpace < 3*packageSize + (100/*KB*/*1024/*B*/))
							return SyncResultStatus.InsufficientFreeSpace;
						byte[] requestBytes = new byte[requestSize];
						using (FileStream outFs = File.Open (tempFile, FileMode.Create)) {
							while (inFs.IsDataAvailable ()) {
								// Cancellation is checked before each chunk. Each chunk adds one
								// percent, capped at 50, and sleeps 1 ms.
								if (canceled) return SyncResultStatus.Canceled;
								int bytesSize = inFs.Read (requestBytes, 0, requestSize);
								outFs.Write (requestBytes, 0, bytesSize);
								totalProcessedByteSize += bytesSize;

								if (++percentCurent > HALF_TOTAL_PERCENT)
									percentCurent = HALF_TOTAL_PERCENT;
								OnProgressUpdate (new ProgressEventArgs (percentCurent, TOTAL_PERCENT));
								System.Threading.Thread.Sleep(1);
							}
						}
					}
					OnSyncProgressUpdate (new SyncProgressEventArgs (SyncProgressStatus.Extracting));

					retVal = SyncResultStatus.ExtractFail;
					totalExtractSize = -1;
					string destFolder = Util.GetProjectFolder (app);
					string cacheFolder = Path.Combine (Util.GetProjectFolder (app), app.Version.ToString ());
					cacheChanged = Clear (destFolder);
					app.Status = CacheStatus.NoCacheAvailable;

					using (ZipFile zip = ZipFile.Read (tempFile)) {
						totalExtractSize = zip.Entries.Sum (z => z.UncompressedSize);
						long freeSpace = GetFreeSpace ();
						if (freeSpace > -1 && freeSpace < totalExtractSize + (100/*KB*/*1024/*B*/))
							return SyncResultStatus.InsufficientFreeSpace;
						zip.ExtractProgress += (o, e) => {
							if (percentCurent < HALF_TOTAL_PERCENT)
								percentCurent = HALF_TOTAL_PERCENT;
							if (++percentCurent > TOTAL_PERCENT)
								percentCurent = TOTAL_PERCENT;
							OnProgressUpdate (new ProgressEventArgs (percentCurent, TOTAL_PERCENT));
						};
						ExtractWithinFolder (zip, cacheFolder);
					}
					lock (projectCache) { projectCache [app.UniqueKey] = new ProjectCacheRecord (app, totalExtractSize); }
					cacheChanged = true;
					app.Status = CacheStatus.Available;
					// A cancel that arrives during extraction still leaves the new record and
					// status in place, but the call reports Canceled.
					if (canceled) return SyncResultStatus.Canceled;
					return SyncResultStatus.OK;
				}
				catch (Exception ex) {
					Trace.Debug (ex.Message);
					return retVal;
				}
				finally {
					if (cacheChanged)
						Save ();
				}
			}


			/// <summary>
			/// Validates every entry before extracting any of them, so one bad name aborts with
			/// nothing written. For example, with folder "/p/3", the root is "/p/3/", and an entry
			/// "../x" resolves to "/p/x" and throws.
			/// </summary>
			private static void ExtractWithinFolder (ZipFile zip, string folder)
			{
				string root = Path.GetFullPath (folder).TrimEnd (Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				foreach (ZipEntry entry in zip.Entries) {
					string target = Path.GetFullPath (Path.Combine (root, entry.FileName));
					// The second test accepts an entry that resolves to the folder itself, which
					// lacks the trailing separator.
					if (!target.StartsWith (root, StringComparison.Ordinal) && target + Path.DirectorySeparatorChar != root)
						throw new IOException ("Zip entry outside of target folder: " + entry.FileName);
				}
				foreach (ZipEntry entry in zip.Entries)
					entry.Extract (folder);
			}

			private long GetFreeSpace ()
			{
				var stat = new StatFs (Util.GetProjectFolder ());
				// The cast to long happens before the multiplication, so large volumes do not
				// overflow the int product.
				return (long)stat.AvailableBlocks * stat.BlockSize;
			}

			/// <summary>
			/// Asks the server for the size with a HEAD request that has a 1 second timeout, and
			/// needs more than three times that size plus 100 KB free. It returns true when free
			/// space is not positive or the size is unknown, so the download proceeds unchecked.
			/// </summary>
			private bool CheckFreeSpace ()
			{
				long freeSpace = GetFreeSpace ();
				if (freeSpace > 0) {
					long requiredSpace = -1;

					var req = (HttpWebRequest)WebRequest.Create (new Uri (Util.GetServerUrl (app, app.ProjectZip)));
					req.Timeout = 1000;
					req.Method = "HEAD";
					if (authHeader != null)
						req.Headers[HttpRequestHeader.Authorization] = authHeader;
					try {
						requiredSpace = req.GetResponse ().ContentLength;
					}
					catch (WebException e) {
						// An HTTP error response can still carry a Content-Length. Timeouts have
						// no response and leave the size at -1.
						var resp = e.Response as HttpWebResponse;
						if (e.Response != null)
							requiredSpace = resp.ContentLength;
					}
					if (requiredSpace > 0)
						return freeSpace > requiredSpace*3 + (100/*KB*/*1024/*B*/);
				}
				return true;
			}

			/// <summary>
			/// Empties the application's whole project folder, covering every version. Only
			/// IOException is logged here, and other exceptions reach the caller's catch. The
			/// record removal is not saved here and raises no CacheRemoved, and the return value
			/// tells the caller to save.
			/// </summary>
			private bool Clear (string destFolder)
			{
				if (Directory.Exists (destFolder)) {
					try {
						Util.EmptyFolder (new DirectoryInfo (destFolder));
					}
					catch (IOException ex) {
						Trace.Warning (ex.Message);
					}
				}
				lock (projectCache) {
					if (projectCache.ContainsKey (app.UniqueKey)) {
						projectCache.Remove (app.UniqueKey);
						return true;
					}
					return false;
				}
			}

			System.Threading.ManualResetEvent sleepEvent = 
				new System.Threading.ManualResetEvent (false);

			public void Cancel ()
			{
				canceled = true;
				sleepEvent.Set ();
			}
		}
		#endregion CacheDownloader
	}

	#region CacheRecord
	/// <summary>
	/// Marked serializable because BinaryFormatter writes records and their App inside the
	/// dictionary in cache.bin.
	/// </summary>
	[Serializable]
	public class ProjectCacheRecord
	{
		public AirPlusApplication App { get; private set; }

		public long Timestamp{
			get { return App.Timestamp; }
		}

		/// <summary>
		/// Holds the summed uncompressed size of the zip entries at extraction time.
		/// </summary>
		public long SizeBytes { get; private set; }

		internal ProjectCacheRecord (AirPlusApplication app, long size)
		{
			App = app;
			SizeBytes = size;
		}
	}
	#endregion CacheRecord

	#region CredentialsToken
	public class CredentialsToken
	{
		public AirPlusApplication App;
		public string Username = "";
		public string Password = "";

		public CredentialsToken (AirPlusApplication app)
		{
			App = app;
			Username = "";
			Password = "";
		}
	}
	#endregion CredentialsToken

	#region EventArgs
	/// <summary>
	/// Signals a phase change, currently only Extracting, separately from numeric progress.
	/// </summary>
	public class SyncProgressEventArgs
	{
		public SyncProgressStatus Status { get; private set; }

		public SyncProgressEventArgs (SyncProgressStatus status)
		{
			Status = status;
		}
	}

	public class SyncResultEventArgs
	{
		public SyncResultStatus Status { get; private set; }

		public CredentialsToken Token { get; private set; }

		public SyncResultEventArgs (SyncResultStatus status)
		{
			Status = status;
		}

		/// <summary>
		/// A token implies the CredentialsRequired status, so callers read credentials through
		/// Token.
		/// </summary>
		public SyncResultEventArgs (CredentialsToken token)
		{
			Status = SyncResultStatus.CredentialsRequired;
			Token = token;
		}
	}

	/// <summary>
	/// The downloader fills these with a percent value and 100, not with byte counts.
	/// </summary>
	public class ProgressEventArgs
	{
		public long ProcessedBytes { get; private set; }

		public long TotalBytes { get; private set; }

		public ProgressEventArgs (long proc, long total)
		{
			ProcessedBytes = proc;
			TotalBytes = total;
		}
	}
	#endregion EventArgs

}
