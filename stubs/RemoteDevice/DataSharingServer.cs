// Stand-in for an HMI device's DataSharing server, the machine the app's DataSharingDevice talks to:
// variables and alarm groups held in memory and served over TCP in the wire format that client reads and writes.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RemoteDevice
{
    /// <summary>
    /// Lines for Command and LoadFile: "var NAME TYPE VALUE", "set NAME VALUE", "alarm GROUP ID MESSAGE",
    /// "clear GROUP ID"; blank lines and lines starting with # are skipped.
    /// Types: BOOL INT UINT DINT UDINT INTEGER REAL STRING.
    /// </summary>
    public class DataSharingServer : TcpServer
    {
        /// <summary>Handshake status: 0 accepts; 3 different version, 6 maximum connections, 7 disabled,
        /// 8 or 9 already connected answer that status and close.</summary>
        public uint InitStatus;
        /// <summary>Server version answered in the handshake; the app refuses below 0x00130000.</summary>
        public uint Version = 0x00130004;
        /// <summary>Heartbeat interval (ms) answered in the handshake; 0 turns heartbeats off.</summary>
        public int Heartbeat = 1000;

        const int Cap = 1000, ALRM = 1, ACK = 2, RTN = 3, UNACK = 4;
        const int StOk = 0x30, StOkData = 0x330, StNoName = 0x101, StWriteFailed = 0x1001;
        static readonly string[] Types = { "BOOL", "INT", "UINT", "DINT", "UDINT", "INTEGER", "REAL", "STRING" };
        readonly object sync = new object();
        readonly Dictionary<string, Var> vars = new Dictionary<string, Var>();
        readonly Dictionary<string, Group> groups = new Dictionary<string, Group>();
        readonly List<Conn> conns = new List<Conn>();
        readonly TextWriter log;

        public DataSharingServer(int port = 0, TextWriter log = null) : base(IPAddress.Any, port)
        {
            this.log = TextWriter.Synchronized(log ?? Console.Out);
        }

        protected override void Serve(TcpClient client)
        {
            var c = new Conn(this, client.Client);
            lock (sync) conns.Add(c);
            c.Run();
        }

        public void AddVariable(string name, string type, string value)
        {
            type = type.ToUpperInvariant();
            if (Array.IndexOf(Types, type) < 0) throw new ArgumentException("unknown type " + type);
            lock (sync) vars[name] = new Var { Name = name, Type = type, Value = Parse(type, value) };
        }

        /// <summary>The value as the write lines print it, or null for an unknown name.</summary>
        public string GetValue(string name)
        {
            lock (sync) return vars.TryGetValue(name, out var v) ? Format(v.Value) : null;
        }

        /// <summary>Defines alarm ID of GROUP with MESSAGE and raises it (active, unacknowledged).</summary>
        public void AddAlarm(string group, int id, string message)
        {
            lock (sync) GetGroup(group).Raise(id, message);
        }

        public bool Command(string line)
        {
            var a = line.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#")) return true;
            var rest = a.Length > 1 ? a[1] : "";
            try
            {
                switch (a[0])
                {
                    case "var":
                        a = Args(rest, 3);
                        AddVariable(a[0], a[1], a[2]);
                        return true;
                    case "set":
                        a = Args(rest, 2);
                        lock (sync)
                        {
                            if (!vars.TryGetValue(a[0], out var v)) return false;
                            v.Value = Parse(v.Type, a[1]);
                            Push(v);
                        }
                        return true;
                    case "alarm":
                        a = Args(rest, 3);
                        AddAlarm(a[0], int.Parse(a[1], CultureInfo.InvariantCulture), a[2]);
                        return true;
                    case "clear":
                        a = Args(rest, 2);
                        lock (sync) return groups.TryGetValue(a[0], out var g) && g.Clear(int.Parse(a[1], CultureInfo.InvariantCulture));
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException) { }
            return false;
        }

        /// <summary>Runs every line of the file through Command; a line it refuses throws.</summary>
        public void LoadFile(string path)
        {
            var lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
                if (!Command(lines[i])) throw new FormatException($"{path}:{i + 1}: {lines[i]}");
        }

        static string[] Args(string rest, int n)
        {
            var a = rest.Split((char[])null, n, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length < n) throw new FormatException();
            a[n - 1] = a[n - 1].Trim();
            return a;
        }

        // ---- values ----

        class Var { public string Name, Type; public object Value; }

        static object Parse(string type, string text)
        {
            switch (type)
            {
                case "BOOL":
                    switch (text.ToLowerInvariant()) { case "1": case "true": case "on": return true; case "0": case "false": case "off": return false; }
                    throw new FormatException(text);
                case "REAL": return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                case "STRING": return text;
                default: return Wrap(type, long.Parse(text, CultureInfo.InvariantCulture));
            }
        }

        static long Wrap(string type, long v) =>
            type == "INT" ? (short)v : type == "UINT" ? (ushort)v : type == "UDINT" ? (uint)v : (long)(int)v;

        static string Format(object v) => v is bool b ? (b ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture);

        /// <summary>INT and UINT go as 2 bytes, DINT, UDINT, INTEGER and REAL as 4, BOOL as 4 bytes of 0xFF or 0,
        /// STRING as UTF-16LE; all little-endian, as DataSharingDevice.UpdateVariable reads them.</summary>
        static byte[] Encode(Var v)
        {
            var b = new byte[4];
            switch (v.Type)
            {
                case "BOOL": if ((bool)v.Value) b = new byte[] { 255, 255, 255, 255 }; return b;
                case "INT": case "UINT": return new DsWriter().U16LE((int)(long)v.Value).ToArray();
                case "REAL": BinaryPrimitives.WriteSingleLittleEndian(b, (float)v.Value); return b;
                case "STRING": return Encoding.Unicode.GetBytes((string)v.Value);
                default: return new DsWriter().I32LE((long)v.Value).ToArray();
            }
        }

        /// <summary>Reads a written value: the app sends every integer type as 4 bytes, BOOL as 4 bytes.</summary>
        static object Decode(string type, byte[] d)
        {
            switch (type)
            {
                case "BOOL": return d.Any(x => x != 0);
                case "REAL": return BinaryPrimitives.ReadSingleLittleEndian(d);
                case "STRING": return Encoding.Unicode.GetString(d);
                case "UDINT": return (long)BinaryPrimitives.ReadUInt32LittleEndian(d);
                default: return Wrap(type, d.Length >= 4 ? BinaryPrimitives.ReadInt32LittleEndian(d) : BinaryPrimitives.ReadInt16LittleEndian(d));
            }
        }

        static long Secs(DateTime t) => t == default ? 0 : (long)(t - DateTime.UnixEpoch).TotalSeconds;

        void Push(Var v)
        {
            foreach (var c in conns.ToArray()) c.PushUpdate(v.Name);
        }

        // ---- alarms ----

        class Rec { public int Id, State; public DateTime Active, Ack, Rtn; }
        class Change { public int Mode, Op, Index; public byte[] Entry; }

        Group GetGroup(string name)
        {
            if (!groups.TryGetValue(name, out var g)) groups[name] = g = new Group { Server = this, Name = name, Index = groups.Count };
            return g;
        }

        /// <summary>Containers by display mode: 0 active, 1 history (alarms that left the active list), 2 log (one
        /// record per raise, ack and return). Every change goes to each subscribed client as one numbered update.</summary>
        class Group
        {
            public DataSharingServer Server;
            public string Name;
            public int Index;
            public readonly Dictionary<int, string> Messages = new Dictionary<int, string>();
            public readonly List<Rec>[] Lists = { new List<Rec>(), new List<Rec>(), new List<Rec>() };

            public void Raise(int id, string message)
            {
                bool known = Messages.ContainsKey(id);
                Messages[id] = message;   // a client that knows the tag keeps the old text until it resubscribes
                if (!known) foreach (var c in Server.conns.ToArray()) c.SendTags(this, new[] { id });
                var ch = new List<Change>();
                var now = Now();
                int i = Lists[0].FindIndex(r => r.Id == id);
                if (i < 0) Add(ch, 0, new Rec { Id = id, State = ALRM, Active = now });
                else if (Lists[0][i].State == UNACK)
                {
                    var r = Lists[0][i];
                    r.State = ALRM; r.Active = now; r.Ack = r.Rtn = default;
                    Update(ch, i);
                }
                else return;
                Log(ch, id, ALRM, now);
                Broadcast(ch);
            }

            public bool Clear(int id)
            {
                int i = Lists[0].FindIndex(r => r.Id == id);
                if (i < 0) return false;
                var rec = Lists[0][i];
                if (rec.State == UNACK) return true;
                var ch = new List<Change>();
                rec.Rtn = Now();
                if (rec.State == ACK) Retire(ch, i);
                else { rec.State = UNACK; Update(ch, i); }
                Log(ch, id, RTN, rec.Rtn);
                Broadcast(ch);
                return true;
            }

            public void Ack(int id, List<Change> ch)
            {
                int i = Lists[0].FindIndex(r => r.Id == id);
                if (i < 0) return;
                var rec = Lists[0][i];
                rec.Ack = Now();
                if (rec.State == ALRM) { rec.State = ACK; Update(ch, i); }
                else if (rec.State == UNACK) Retire(ch, i);
                else return;
                Log(ch, id, ACK, rec.Ack);
            }

            public void Operation(int op, int mode, int id)
            {
                var ch = new List<Change>();
                switch (op)
                {
                    case 0:
                        Server.log.WriteLine($"ds ack {Name} {id}");
                        Ack(id, ch);
                        break;
                    case 3:
                        Server.log.WriteLine($"ds ack-all {Name}");
                        foreach (var r in Lists[0].ToArray()) Ack(r.Id, ch);
                        break;
                    case 1:
                        Server.log.WriteLine($"ds delete-all {Name}");
                        if (mode >= 0 && mode < 3)
                            for (int i = Lists[mode].Count - 1; i >= 0; i--) Remove(ch, mode, i);
                        break;
                }
                Broadcast(ch);
            }

            static DateTime Now() { var t = DateTime.UtcNow; return t.AddTicks(-(t.Ticks % TimeSpan.TicksPerSecond)); }

            void Retire(List<Change> ch, int i)
            {
                var r = Lists[0][i];
                Remove(ch, 0, i);
                Add(ch, 1, new Rec { Id = r.Id, State = RTN, Active = r.Active, Ack = r.Ack, Rtn = r.Rtn });
            }

            void Log(List<Change> ch, int id, int state, DateTime t) => Add(ch, 2, new Rec { Id = id, State = state, Active = t, Ack = t, Rtn = t });

            void Add(List<Change> ch, int mode, Rec r)
            {
                var l = Lists[mode];
                l.Add(r);
                ch.Add(new Change { Mode = mode, Op = 1, Index = l.Count - 1, Entry = Entry(mode, r) });
                if (l.Count > Cap) l.RemoveAt(0);   // the client drops its oldest the same way
            }

            void Update(List<Change> ch, int i) => ch.Add(new Change { Mode = 0, Op = 3, Index = i, Entry = Entry(0, Lists[0][i]) });

            void Remove(List<Change> ch, int mode, int i)
            {
                Lists[mode].RemoveAt(i);
                ch.Add(new Change { Mode = mode, Op = 2, Index = i });
            }

            void Broadcast(List<Change> ch)
            {
                if (ch.Count > 0) foreach (var c in Server.conns.ToArray()) c.SendChanges(this, ch);
            }

            /// <summary>All records as additions, for a newly subscribed client.</summary>
            public List<Change> Snapshot()
            {
                var ch = new List<Change>();
                for (int m = 0; m < 3; m++)
                    for (int i = 0; i < Lists[m].Count; i++) ch.Add(new Change { Mode = m, Op = 1, Index = i, Entry = Entry(m, Lists[m][i]) });
                return ch;
            }

            /// <summary>A record as DsRemoteAlarmEntry reads it: state, type, flags (int value, tag id, entry id),
            /// the mode's timestamps, value, tag id and entry id (both the alarm id).</summary>
            static byte[] Entry(int mode, Rec r)
            {
                var w = new DsWriter().U8(r.State).U8(0).U8(0xA2).U8(0);
                if (mode == 0) w.I32BE(Secs(r.Active)).I32BE(Secs(r.State == UNACK ? r.Rtn : r.Ack));
                else if (mode == 1) w.I32BE(Secs(r.Active)).I32BE(Secs(r.Ack)).I32BE(Secs(r.Rtn));
                else w.I32BE(Secs(r.State == ALRM ? r.Active : r.State == ACK ? r.Ack : r.Rtn));
                return w.I32BE(0).I32BE(r.Id).I32BE(r.Id).ToArray();
            }
        }

        // ---- one client connection ----

        class Sub { public Group G; public string Client; public int NextPacket; }

        class Conn
        {
            readonly DataSharingServer s;
            readonly Socket sock;
            readonly NetworkStream ns;
            readonly object sendLock = new object();
            readonly Dictionary<uint, string> subs = new Dictionary<uint, string>();       // client's master index -> name
            readonly Dictionary<string, Sub> alarmSubs = new Dictionary<string, Sub>();    // by client group name
            byte[] partial = Array.Empty<byte>();
            Timer heartbeat;
            bool closed;

            public Conn(DataSharingServer server, Socket socket)
            {
                s = server;
                sock = socket;
                sock.NoDelay = true;
                sock.SendTimeout = 5000;
                ns = new NetworkStream(sock);
            }

            public void Run()
            {
                try
                {
                    // Initialize: 0x23, client version and proposed heartbeat (LE). Reply: 33 bytes.
                    if (Recv(1)[0] != 0x23) return;
                    Recv(8);
                    Send(new DsWriter().U8(0x24).I32LE(s.InitStatus).I32LE(s.Version).I32LE(s.Heartbeat).Bytes(new byte[20]).ToArray());
                    if (s.InitStatus != 0) return;
                    if (s.Heartbeat > 0)
                    {
                        int period = Math.Max(s.Heartbeat / 2, 10);
                        heartbeat = new Timer(_ => { try { Send(new byte[] { 0x21 }); } catch { Close(); } }, null, period, period);
                    }
                    while (true)
                    {
                        int type = Recv(1)[0];
                        switch (type)
                        {
                            case 0x21: case 0x22: break;      // heartbeat, data update acknowledgement
                            case 0x2e: Transaction(); break;
                            case 0x2c: ObjectWrite(); break;
                            default: throw new InvalidDataException($"unknown message type 0x{type:x2}");
                        }
                    }
                }
                catch (InvalidDataException e) { s.log.WriteLine("ds: " + e.Message); }
                catch (Exception) { }
                finally { Close(); }
            }

            public void Close()
            {
                lock (s.sync)
                {
                    if (closed) return;
                    closed = true;
                    s.conns.Remove(this);
                }
                heartbeat?.Dispose();
                sock.Close();
            }

            byte[] Recv(int n)
            {
                var b = new byte[n];
                ns.ReadExactly(b, 0, n);
                return b;
            }

            int RecvU16() => BinaryPrimitives.ReadUInt16LittleEndian(Recv(2));
            uint RecvU32() => BinaryPrimitives.ReadUInt32LittleEndian(Recv(4));
            string RecvName() => Encoding.Unicode.GetString(Recv(RecvU16()));

            void Send(byte[] b)
            {
                lock (sendLock) ns.Write(b, 0, b.Length);
            }

            /// <summary>A transaction: records of method byte (low bits 0x2F) and fields, ended by 15. Reply 0x2f and,
            /// per record, a LE status word, for a good read followed by time, LE length and the data.</summary>
            void Transaction()
            {
                var ops = new List<(int m, string name, uint idx, byte[] data)>();
                while (true)
                {
                    int m = Recv(1)[0] & 0x2F;
                    if (m == 15) break;
                    string name = null;
                    uint idx = 0;
                    byte[] data = null;
                    switch (m)
                    {
                        case 1: name = RecvName(); break;
                        case 2: Recv(1); name = RecvName(); data = Recv(RecvU16()); break;
                        case 3: name = RecvName(); idx = RecvU32(); break;
                        case 4: idx = RecvU32(); break;
                        default: throw new InvalidDataException("unknown transaction method " + m);
                    }
                    ops.Add((m, name, idx, data));
                }
                lock (s.sync)
                {
                    var w = new DsWriter().U8(0x2f);
                    var fresh = new List<uint>();
                    var written = new List<Var>();
                    foreach (var op in ops)
                    {
                        Var v = null;
                        if (op.m != 4 && !s.vars.TryGetValue(op.name, out v)) { w.I32LE(StNoName); continue; }
                        switch (op.m)
                        {
                            case 1:
                                var d = Encode(v);
                                w.I32LE(StOkData).I32LE(Secs(DateTime.UtcNow)).U16LE(d.Length).Bytes(d);
                                break;
                            case 2:
                                try { v.Value = Decode(v.Type, op.data); }
                                catch (ArgumentException) { w.I32LE(StWriteFailed); break; }
                                s.log.WriteLine($"ds write {v.Name} = {Format(v.Value)}");
                                w.I32LE(StOk);
                                written.Add(v);
                                break;
                            case 3:
                                subs[op.idx] = v.Name;
                                fresh.Add(op.idx);
                                w.I32LE(StOk);
                                break;
                            case 4:
                                subs.Remove(op.idx);
                                w.I32LE(StOk);
                                break;
                        }
                    }
                    Send(w.ToArray());
                    if (fresh.Count > 0) SendUpdate(fresh);
                    foreach (var v in written) s.Push(v);
                }
            }

            public void PushUpdate(string name)
            {
                var idxs = subs.Where(kv => kv.Value == name).Select(kv => kv.Key).ToList();
                if (idxs.Count > 0) Guard(() => SendUpdate(idxs));
            }

            /// <summary>0x2a, then per item LE index, LE size, quality 0, time and data; ended by index 0xFFFFFFFF.</summary>
            void SendUpdate(List<uint> idxs)
            {
                var w = new DsWriter().U8(0x2a);
                foreach (var i in idxs)
                {
                    var d = Encode(s.vars[subs[i]]);
                    w.I32LE(i).U16LE(d.Length).U8(0).I32LE(Secs(DateTime.UtcNow)).Bytes(d);
                }
                Send(w.I32LE(0xFFFFFFFF).ToArray());
            }

            void Guard(Action a)
            {
                try { a(); } catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException) { Close(); }
            }

            /// <summary>0x2c, then three LE ints (bytes still to come after this fragment, 0, this fragment's length)
            /// and the fragment.</summary>
            void ObjectWrite()
            {
                var h = Recv(12);
                int more = BinaryPrimitives.ReadInt32LittleEndian(h);
                int len = BinaryPrimitives.ReadInt32LittleEndian(h.AsSpan(8));
                if (more < 0 || len < 0) throw new InvalidDataException("bad object length");
                partial = partial.Concat(Recv(len)).ToArray();
                if (more > 0) return;
                var payload = partial;
                partial = Array.Empty<byte>();
                lock (s.sync) HandleObject(new DsReader(payload));
            }

            void HandleObject(DsReader r)
            {
                int type = r.U8();
                if (type == 12)   // packed: BE count, then BE length and object, each
                {
                    int n = r.U16BE();
                    for (int i = 0; i < n; i++) HandleObject(new DsReader(r.Take(r.U16BE())));
                    return;
                }
                if (type != 10) throw new InvalidDataException("unknown object type " + type);
                r.U8();   // session
                int action = r.U8();
                string server = r.Str();
                switch (action)
                {
                    case 0: Subscribe(s.GetGroup(server), r.Str()); break;     // add group
                    case 5: alarmSubs.Remove(r.Str()); break;                   // reset
                    case 6: break;                                              // receipt: client name, packet id
                    case 3:                                                     // operation
                        r.Take(2);
                        int op = r.U8(), mode = r.I32BE();
                        r.I32BE();
                        int id = r.I32BE();
                        if (s.groups.TryGetValue(server, out var g)) g.Operation(op, mode, id);
                        break;
                    default: throw new InvalidDataException("unknown alarm action " + action);
                }
            }

            void Subscribe(Group g, string client)
            {
                var sub = alarmSubs[client] = new Sub { G = g, Client = client };
                var init = new DsWriter().U8(0).I32BE(g.Index).I32BE(Cap).I32BE(Cap).I32BE(Cap).I32BE(0).StrArray(g.Name)
                    .StrArray("LoLo").StrArray("Lo").StrArray("Normal").StrArray("Hi").StrArray("HiHi")
                    .StrArray("Minor").StrArray("Major").StrArray("Minor deviation").StrArray("Major deviation")
                    .StrArray("Active").StrArray("Acknowledged").StrArray("Returned").StrArray("Unacknowledged");
                Guard(() =>
                {
                    SendAlarm(sub, 0, init);
                    if (g.Messages.Count > 0) SendAlarm(sub, 1, Tags(g, g.Messages.Keys));
                    SendAlarm(sub, 8, new DsWriter());
                    var snap = g.Snapshot();
                    if (snap.Count > 0) SendAlarm(sub, 2, Packet(sub, snap));
                });
            }

            public void SendTags(Group g, IEnumerable<int> ids)
            {
                foreach (var sub in alarmSubs.Values.Where(x => x.G == g).ToArray()) Guard(() => SendAlarm(sub, 1, Tags(g, ids)));
            }

            public void SendChanges(Group g, List<Change> ch)
            {
                foreach (var sub in alarmSubs.Values.Where(x => x.G == g).ToArray()) Guard(() => SendAlarm(sub, 2, Packet(sub, ch)));
            }

            /// <summary>Per tag: name, BE id, type, PLC name, message array, severity, limit array, alarm type.</summary>
            static DsWriter Tags(Group g, IEnumerable<int> ids)
            {
                var w = new DsWriter();
                foreach (var id in ids)
                    w.Str(g.Name + "." + id).I32BE(id).U8(0).Str("").StrArray(g.Messages[id]).I32BE(1).StrArray("").I32BE(0);
                return w;
            }

            /// <summary>BE packet id (consecutive from 0 per subscription), then per change: 0, mode, operation, index
            /// and, except for a removal, the BE-length-prefixed record.</summary>
            static DsWriter Packet(Sub sub, List<Change> ch)
            {
                var w = new DsWriter().I32BE(sub.NextPacket++);
                foreach (var c in ch)
                {
                    w.U8(0).I32BE(c.Mode).I32BE(c.Op).I32BE(c.Index);
                    if (c.Op != 2) w.U16BE(c.Entry.Length).Bytes(c.Entry);
                }
                return w;
            }

            /// <summary>Object 10, session 0, opcode, server and client group names, data; split into fragments of at
            /// most 4032 bytes.</summary>
            void SendAlarm(Sub sub, int opcode, DsWriter data)
            {
                var p = new DsWriter().U8(10).U8(0).U8(opcode).Str(sub.G.Name).Str(sub.Client).Bytes(data.ToArray()).ToArray();
                lock (sendLock)
                    for (int off = 0; off < p.Length;)
                    {
                        int n = Math.Min(4032, p.Length - off);
                        Send(new DsWriter().U8(0x2c).I32LE(p.Length - off - n).I32LE(0).I32LE(n).Bytes(p.AsSpan(off, n).ToArray()).ToArray());
                        off += n;
                    }
            }
        }
    }
}
