// Stand-in for the remote-viewer server of an HMI device: answers the viewer protocol (INIT, LOGIN,
// CONFIG, REFRESH, UPDATE; all integers little-endian, each reply id = request id + 256) with frames it
// draws, and prints each TOUCH it receives.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RemoteDevice
{
    // INIT status the server answers with; None accepts the connection.
    public enum ViewerRefusal { None = 0, DisabledByUser = 1, MaximumConnections = 2, RemoteError = 3, AirPlusConnected = 4 }

    public class ViewerServer : TcpServer
    {
        const uint ProtocolId = 0x6E4F95A7;
        const ushort Version = 6;

        readonly int width, height, colorMode;
        readonly string user, password;
        readonly TextWriter log;
        int frameNumber;

        public ViewerRefusal Refusal = ViewerRefusal.None;
        public int FrameIntervalMS = 40;

        // colorMode: 1 greyscale 8-bit, 2 RGB565, 3 RGB888, 4 JPEG (sent as RGB888 bytes, as the client reads it).
        // A non-null user makes INIT ask for a login, checked against user and password.
        public ViewerServer(int port, int width = 640, int height = 480, int colorMode = 1, string user = null, string password = null, TextWriter log = null)
            : base(IPAddress.Loopback, port)
        {
            this.width = width;
            this.height = height;
            this.colorMode = colorMode;
            this.user = user;
            this.password = password;
            this.log = TextWriter.Synchronized(log ?? Console.Out);
        }

        protected override void Serve(TcpClient client)
        {
            client.NoDelay = true;
            NetworkStream stream = client.GetStream();
            BinaryReader reader = new BinaryReader(stream);
            BinaryWriter writer = new BinaryWriter(stream);
            bool loggedIn = user == null;
            for (; ; )
            {
                ushort id = reader.ReadUInt16();
                if (!loggedIn && id > 2) break;
                if (id == 6)
                {
                    reader.ReadUInt16();    // reserved
                    ushort kind = reader.ReadUInt16();
                    ushort x = reader.ReadUInt16(), y = reader.ReadUInt16();
                    log.WriteLine("viewer touch " + (kind == 1 ? "down" : "up") + " " + x + " " + y);
                    continue;   // no reply
                }
                if (id < 1 || id > 5) break;
                writer.Write((ushort)(id + 256));
                if (id == 1)
                {
                    uint protocolId = reader.ReadUInt32();
                    reader.ReadUInt16();    // client version
                    reader.ReadUInt64();
                    if (protocolId != ProtocolId) break;
                    writer.Write(Version);
                    writer.Write((ushort)Refusal);
                    writer.Write((ushort)(user == null ? 0 : 1));   // login required
                    writer.Write(0UL);      // no encryption key
                    if (Refusal != ViewerRefusal.None) break;
                }
                else if (id == 2)
                {
                    string u = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
                    string p = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadUInt16() * 2));
                    loggedIn = u == user && p == password;
                    writer.Write((ushort)(loggedIn ? 0 : 1));
                }
                else if (id == 3)
                {
                    reader.ReadBytes(6);    // preferred width, height, colour mode: the server keeps its own
                    writer.Write((ushort)width);
                    writer.Write((ushort)height);
                    writer.Write((ushort)colorMode);
                }
                else
                {
                    if (id == 4) log.WriteLine("viewer refresh");
                    else Thread.Sleep(FrameIntervalMS);
                    writer.Write(DrawFrame());
                }
            }
        }

        // A diagonal gradient that moves each frame, with a bar sweeping across.
        byte[] DrawFrame()
        {
            int n = Interlocked.Increment(ref frameNumber);
            int bpp = colorMode == 2 ? 2 : colorMode == 1 ? 1 : 3;
            byte[] frame = new byte[width * height * bpp];
            int bar = n % Math.Max(width, 1);
            for (int y = 0, i = 0; y < height; y++)
                for (int x = 0; x < width; x++, i += bpp)
                {
                    bool onBar = Math.Abs(x - bar) < 3;
                    int r = onBar ? 255 : (x * 255 / width + n * 4) & 255, g = onBar ? 255 : y * 255 / height, b = onBar ? 255 : (n * 16) & 255;
                    if (bpp == 1) frame[i] = (byte)((r * 3 + g * 6 + b) / 10);
                    else if (bpp == 2)
                    {
                        int v = (r >> 3) << 11 | (g >> 2) << 5 | b >> 3;
                        frame[i] = (byte)v;
                        frame[i + 1] = (byte)(v >> 8);
                    }
                    else
                    {
                        frame[i] = (byte)r;
                        frame[i + 1] = (byte)g;
                        frame[i + 2] = (byte)b;
                    }
                }
            return frame;
        }
    }
}
