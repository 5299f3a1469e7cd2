// Part of the remote-device stand-in: the TCP listener its servers share, accepting each client
// on its own background thread and closing them all on Stop.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RemoteDevice
{
	public abstract class TcpServer
	{
		readonly IPAddress address;
		readonly List<TcpClient> clients = new List<TcpClient>();
		TcpListener listener;

		/// <summary>The port listened on; after Start, the actual one when 0 was given.</summary>
		public int Port { get; private set; }

		protected TcpServer(IPAddress address, int port)
		{
			this.address = address;
			Port = port;
		}

		public void Start()
		{
			listener = new TcpListener(address, Port);
			listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			TcpListener l = listener;
			new Thread(() => {
				try {
					while (true) {
						TcpClient client = l.AcceptTcpClient();
						lock (clients) clients.Add(client);
						new Thread(() => {
							try {
								Serve(client);
							}
							catch (Exception) { }
							finally {
								lock (clients) clients.Remove(client);
								client.Dispose();
							}
						}) { IsBackground = true }.Start();
					}
				}
				catch (Exception) { } // the listener was stopped
			}) { IsBackground = true }.Start();
		}

		/// <summary>Closes the listener and every client connection.</summary>
		public void Stop()
		{
			listener?.Stop();
			lock (clients) {
				foreach (TcpClient c in clients)
					c.Dispose();
				clients.Clear();
			}
		}

		/// <summary>Talks to one client until it or Stop closes the connection; its exceptions end just that connection.</summary>
		protected abstract void Serve(TcpClient client);
	}
}
