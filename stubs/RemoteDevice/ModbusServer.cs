// Stands in for a PLC the app reads and writes over Modbus TCP: a server holding 65536 holding
// registers in memory, answering functions 3, 6 and 16 and printing every write it receives.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace RemoteDevice
{
	public class ModbusServer : TcpServer
	{
		readonly ushort[] registers = new ushort[65536];
		readonly TextWriter log;

		public ModbusServer(int port = 502, IPAddress address = null, TextWriter log = null) : base(address ?? IPAddress.Loopback, port)
		{
			this.log = log ?? Console.Out;
		}

		public ushort GetRegister(ushort addr)
		{
			lock (registers) return registers[addr];
		}

		public void SetRegister(ushort addr, ushort value)
		{
			lock (registers) registers[addr] = value;
		}

		/// <summary>Handles a typed command `reg ADDR VALUE` (VALUE -32768..65535); true if it was one.</summary>
		public bool Command(string line)
		{
			string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length != 3 || w[0] != "reg" || !ushort.TryParse(w[1], out ushort addr)
				|| !int.TryParse(w[2], out int value) || value < short.MinValue || value > ushort.MaxValue)
				return false;
			SetRegister(addr, (ushort)value);
			return true;
		}

		protected override void Serve(TcpClient client)
		{
			Socket s = client.Client;
			while (true) {
				byte[] header = Receive(s, 7);
				// The MBAP length field counts the unit identifier plus the PDU, hence the minus
				// one; the Modbus specification caps a PDU at 253 bytes, a limit this stub does
				// not check.
				byte[] pdu = Receive(s, (header[4] << 8 | header[5]) - 1);
				byte[] reply = pdu.Length > 0 ? Answer(pdu) : new byte[] { 0x80, 3 };
				byte[] frame = new byte[7 + reply.Length];
				// The transaction and protocol identifiers are echoed unchecked and any unit
				// identifier is answered, although the Modbus TCP specification requires a
				// protocol identifier of 0.
				Array.Copy(header, frame, 4);
				frame[4] = (byte)((reply.Length + 1) >> 8);
				frame[5] = (byte)(reply.Length + 1);
				frame[6] = header[6];
				reply.CopyTo(frame, 7);
				s.Send(frame);
			}
		}

		static byte[] Receive(Socket s, int length)
		{
			if (length < 0)
				throw new InvalidDataException();
			byte[] buffer = new byte[length];
			for (int got = 0; got < length; ) {
				int n = s.Receive(buffer, got, length - got, SocketFlags.None);
				if (n == 0)
					throw new EndOfStreamException();
				got += n;
			}
			return buffer;
		}

		// The reply PDU to a request PDU.
		byte[] Answer(byte[] pdu)
		{
			byte function = pdu[0];
			int Word(int i) => pdu[i] << 8 | pdu[i + 1];
			byte[] Error(byte code) => new byte[] { (byte)(function | 0x80), code };
			switch (function) {
			case 3: {
				if (pdu.Length != 5)
					return Error(3);
				int start = Word(1), count = Word(3);
				if (count < 1 || count > 125)
					return Error(3);
				if (start + count > 65536)
					return Error(2);
				byte[] reply = new byte[2 + count * 2];
				reply[0] = 3;
				reply[1] = (byte)(count * 2);
				lock (registers)
					for (int i = 0; i < count; i++) {
						reply[2 + i * 2] = (byte)(registers[start + i] >> 8);
						reply[3 + i * 2] = (byte)registers[start + i];
					}
				return reply;
			}
			case 6:
				if (pdu.Length != 5)
					return Error(3);
				Write(Word(1), pdu, 3, 1);
				return pdu;
			case 16: {
				if (pdu.Length < 6)
					return Error(3);
				int start = Word(1), count = Word(3);
				if (count < 1 || count > 123 || pdu[5] != count * 2 || pdu.Length != 6 + count * 2)
					return Error(3);
				if (start + count > 65536)
					return Error(2);
				Write(start, pdu, 6, count);
				return pdu[..5];
			}
			default:
				return Error(1);
			}
		}

		void Write(int start, byte[] data, int offset, int count)
		{
			lock (registers)
				for (int i = 0; i < count; i++) {
					ushort value = (ushort)(data[offset + i * 2] << 8 | data[offset + i * 2 + 1]);
					registers[start + i] = value;
					lock (log) log.WriteLine("modbus write {0} = {1}", start + i, value);
				}
		}
	}
}
