// Stands in for the HMI device's web server: HTTP/1.1 on 127.0.0.1 giving the files of a folder
// under /tablet/ (GET and HEAD, 404 for a missing file).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RemoteDevice
{
	public class HttpFileServer : TcpServer
	{
		readonly string folder;

		public HttpFileServer(string folder, int port) : base(IPAddress.Loopback, port)
		{
			this.folder = Path.GetFullPath(folder);
		}

		protected override void Serve(TcpClient client)
		{
			using (NetworkStream stream = client.GetStream()) {
				bool keepAlive = true;
				while (keepAlive) {
					string head = ReadHead(stream);
					if (head == null)
						break;
					string[] lines = head.Split("\r\n");
					string[] request = lines[0].Split(' ');
					if (request.Length != 3)
						break;
					var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (string line in lines[1..]) {
						int colon = line.IndexOf(':');
						if (colon > 0)
							headers[line[..colon].Trim()] = line[(colon + 1)..].Trim();
					}
					// Only a Content-Length body is skipped here; unlike a full HTTP/1.1 server,
					// this stub does not read a chunked request body.
					if (headers.TryGetValue("Content-Length", out string bodyLength))
						for (long n = long.Parse(bodyLength); n > 0; n--)
							if (stream.ReadByte() < 0)
								return;
					headers.TryGetValue("Connection", out string connection);
					keepAlive = request[2] == "HTTP/1.1"
						? !"close".Equals(connection, StringComparison.OrdinalIgnoreCase)
						: "keep-alive".Equals(connection, StringComparison.OrdinalIgnoreCase);
					Respond(stream, request[0], request[1], keepAlive);
				}
			}
		}

		// The request line and headers up to the blank line, or null when the connection closed.
		static string ReadHead(Stream stream)
		{
			var head = new StringBuilder();
			while (head.Length < 4 || head[^1] != '\n' || head[^2] != '\r' || head[^3] != '\n' || head[^4] != '\r') {
				int b = stream.ReadByte();
				if (b < 0)
					return null;
				head.Append((char)b);
			}
			return head.ToString(0, head.Length - 4);
		}

		void Respond(Stream stream, string method, string target, bool keepAlive)
		{
			string file = null;
			int q = target.IndexOfAny(new[] { '?', '#' });
			string path = Uri.UnescapeDataString(q < 0 ? target : target[..q]);
			if (path.StartsWith("/tablet/")) {
				string full = Path.GetFullPath(Path.Combine(folder, path.Substring(8)));
				if (full.StartsWith(folder + Path.DirectorySeparatorChar) && File.Exists(full))
					file = full;
			}
			int status = method != "GET" && method != "HEAD" ? 501 : file == null ? 404 : 200;
			string reason = status == 200 ? "OK" : status == 404 ? "Not Found" : "Not Implemented";
			byte[] error = Encoding.ASCII.GetBytes(reason + "\n");
			long length = status == 200 ? new FileInfo(file).Length : error.Length;
			var head = new StringBuilder();
			head.Append($"HTTP/1.1 {status} {reason}\r\n");
			head.Append("Date: " + DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture) + "\r\n");
			head.Append(status == 200 ? "Content-Type: application/octet-stream\r\n" : "Content-Type: text/plain\r\n");
			head.Append($"Content-Length: {length}\r\n");
			if (status == 200)
				head.Append("Last-Modified: " + File.GetLastWriteTimeUtc(file).ToString("r", CultureInfo.InvariantCulture) + "\r\n");
			head.Append(keepAlive ? "Connection: keep-alive\r\n\r\n" : "Connection: close\r\n\r\n");
			byte[] headBytes = Encoding.ASCII.GetBytes(head.ToString());
			stream.Write(headBytes, 0, headBytes.Length);
			// Range and conditional request headers are read but ignored, so a GET for an existing
			// file always returns the whole file with 200, where a full HTTP server may answer 206
			// or 304.
			if (method == "GET" && status == 200)
				using (FileStream fs = File.OpenRead(file))
					fs.CopyTo(stream);
			else if (method != "HEAD")
				stream.Write(error, 0, error.Length);
			stream.Flush();
		}
	}
}
