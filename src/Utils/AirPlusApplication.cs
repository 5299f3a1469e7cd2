using System;
using System.Net;

namespace HMI.Utils
{
	/// <summary>
	/// A remote HMI device's web server, where its projects are fetched from.
	/// </summary>
	[Serializable]
	public class RemoteApplication
	{
		public string HostString { get; set; }
		public int HttpPort { get; set; }
	}

	/// <summary>
	/// A project on a remote device and its place in the cache. BinaryFormatter keeps it in the
	/// cache index.
	/// </summary>
	[Serializable]
	public class AirPlusApplication : RemoteApplication
	{
		public Guid DeviceUuid { get; set; }
		public string ApplicationUuid { get; set; }
		public string DeviceDirectoryName { get; set; }
		public long Timestamp { get; set; }
		public string ProjectZip { get; set; }
		public string Version { get; set; }
		public CacheStatus Status { get; set; }

		public string UniqueKey
		{
			get { return DeviceUuid + "/" + ApplicationUuid; }
		}
	}

	/// <summary>
	/// A WebClient whose requests close their connection when done.
	/// </summary>
	public class NoKeepAliveWebClient : WebClient
	{
		protected override WebRequest GetWebRequest(Uri address)
		{
			WebRequest request = base.GetWebRequest(address);
			HttpWebRequest http = request as HttpWebRequest;
			if (http != null)
			{
				http.KeepAlive = false;
			}
			return request;
		}
	}
}
