// Stand-in for the machines the app talks to: runs the servers its options name (a PLC over
// Modbus TCP, an HMI device over DataSharing, its web server and its remote-viewer server) and
// takes typed commands for them from standard input.
using System;
using System.Collections.Generic;

namespace RemoteDevice
{
	public static class Program
	{
		const string Usage = "usage: RemoteDevice [--http PORT DIR] [--modbus PORT] [--ds PORT] [--ds-file FILE] [--ds-status N]\n"
			+ "  [--viewer PORT] [--viewer-size WxH] [--viewer-mode N] [--viewer-login USER PASSWORD] [--viewer-refuse N]\n"
			+ "commands: reg ADDR VALUE | var NAME TYPE VALUE | set NAME VALUE | alarm GROUP ID MESSAGE | clear GROUP ID | quit";

		public static int Main(string[] args)
		{
			HttpFileServer http = null;
			ModbusServer modbus = null;
			DataSharingServer ds = null;
			int viewerPort = -1, width = 640, height = 480, mode = 1;
			string user = null, password = null, dsFile = null;
			ViewerRefusal refusal = ViewerRefusal.None;
			uint dsStatus = 0;
			try {
				for (int i = 0; i < args.Length; i++) {
					switch (args[i]) {
					case "--http": http = new HttpFileServer(args[i + 2], int.Parse(args[i + 1])); i += 2; break;
					case "--modbus": modbus = new ModbusServer(int.Parse(args[++i]), System.Net.IPAddress.Any); break;
					case "--ds": ds = new DataSharingServer(int.Parse(args[++i])); break;
					case "--ds-file": dsFile = args[++i]; break;
					case "--ds-status": dsStatus = uint.Parse(args[++i]); break;
					case "--viewer": viewerPort = int.Parse(args[++i]); break;
					case "--viewer-size": string[] s = args[++i].Split('x'); width = int.Parse(s[0]); height = int.Parse(s[1]); break;
					case "--viewer-mode": mode = int.Parse(args[++i]); break;
					case "--viewer-login": user = args[++i]; password = args[++i]; break;
					case "--viewer-refuse": refusal = (ViewerRefusal)int.Parse(args[++i]); break;
					default: throw new ArgumentException(args[i]);
					}
				}
			} catch (Exception) {
				Console.Error.WriteLine(Usage);
				return 2;
			}
			ViewerServer viewer = viewerPort < 0 ? null : new ViewerServer(viewerPort, width, height, mode, user, password) { Refusal = refusal };
			if (http != null) { http.Start(); Console.WriteLine("http on " + http.Port); }
			if (modbus != null) { modbus.Start(); Console.WriteLine("modbus on " + modbus.Port); }
			if (ds != null) {
				ds.InitStatus = dsStatus;
				if (dsFile != null)
					ds.LoadFile(dsFile);
				ds.Start();
				Console.WriteLine("datasharing on " + ds.Port);
			}
			if (viewer != null) { viewer.Start(); Console.WriteLine("viewer on " + viewer.Port); }
			if (http == null && modbus == null && ds == null && viewer == null) {
				Console.Error.WriteLine(Usage);
				return 2;
			}
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
				if (line.Trim().Length == 0)
					continue;
				bool done = (modbus != null && modbus.Command(line)) || (ds != null && ds.Command(line));
				if (!done)
					Console.WriteLine("not taken: " + line);
			}
			// With no input (run in the background) the servers keep going until the process ends.
			if (line == null)
				System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
			return 0;
		}
	}
}
