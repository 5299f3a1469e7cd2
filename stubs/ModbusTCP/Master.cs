// Stands in for the third-party ModbusTCP library: its Master class, a synchronous Modbus TCP client
// (functions 3, 6 and 16) with the members the app calls, in the shapes it calls them.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ModbusTCP
{
	public class Master
	{
		const int Timeout = 1000;
		Socket socket;

		/// <summary>False once the socket failed or a reply did not come; the caller then makes a new Master.</summary>
		public bool connected { get; private set; }

		/// <summary>Connects at once; throws when the connection cannot be made.</summary>
		public Master(string ip, ushort port)
		{
			socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true, ReceiveTimeout = Timeout, SendTimeout = Timeout };
			try {
				Task connect = socket.ConnectAsync(ip, port);
				if (Task.WaitAny(new[] { connect }, Timeout) < 0)
					throw new SocketException((int)SocketError.TimedOut);
				connect.GetAwaiter().GetResult();
			}
			catch {
				socket.Dispose();
				throw;
			}
			connected = true;
		}

		/// <summary>values: the register bytes as on the wire (big-endian), or null on error.</summary>
		public void ReadHoldingRegister(ushort id, ushort startAddress, ushort numInputs, ref byte[] values)
		{
			byte[] reply = Request(id, 3, Word(startAddress, numInputs));
			values = reply == null || reply.Length < 1 || reply[0] != reply.Length - 1 ? null : reply[1..];
		}

		/// <summary>result: the echoed address and value, or null on error.</summary>
		public void WriteSingleRegister(ushort id, ushort startAddress, short value, ref byte[] result)
		{
			result = Request(id, 6, Word(startAddress, (ushort)value));
		}

		/// <summary>Writes values (wire order) from startAddress; an odd length is padded with a zero byte.</summary>
		public void WriteMultipleRegister(ushort id, ushort startAddress, byte[] values, ref byte[] result)
		{
			int count = (values.Length + 1) / 2;
			byte[] pdu = new byte[5 + count * 2];
			Word(startAddress, (ushort)count).CopyTo(pdu, 0);
			pdu[4] = (byte)(count * 2);
			values.CopyTo(pdu, 5);
			result = Request(id, 16, pdu);
		}

		static byte[] Word(ushort a, ushort b)
		{
			return new byte[] { (byte)(a >> 8), (byte)a, (byte)(b >> 8), (byte)b };
		}

		// Sends one request and returns the reply's data after the function code, or null on an
		// exception reply or a failure (a failure also closes the socket).
		byte[] Request(ushort id, byte function, byte[] data)
		{
			if (!connected)
				return null;
			try {
				byte[] frame = new byte[8 + data.Length];
				frame[0] = (byte)(id >> 8);
				frame[1] = (byte)id;
				frame[4] = (byte)((data.Length + 2) >> 8);
				frame[5] = (byte)(data.Length + 2);
				frame[7] = function;
				data.CopyTo(frame, 8);
				socket.Send(frame);
				while (true) {
					byte[] header = Receive(7);
					byte[] pdu = Receive((header[4] << 8 | header[5]) - 1);
					if ((header[0] << 8 | header[1]) != id)
						continue; // a late reply to an earlier request
					if (pdu.Length < 1 || (pdu[0] & 0x7F) != function)
						throw new InvalidOperationException("Modbus reply to another function");
					return pdu[0] == function ? pdu[1..] : null;
				}
			}
			catch (Exception) {
				connected = false;
				socket.Dispose();
				return null;
			}
		}

		byte[] Receive(int length)
		{
			if (length < 0)
				throw new InvalidOperationException("Bad Modbus frame length");
			byte[] buffer = new byte[length];
			for (int got = 0; got < length; ) {
				int n = socket.Receive(buffer, got, length - got, SocketFlags.None);
				if (n == 0)
					throw new SocketException((int)SocketError.ConnectionReset);
				got += n;
			}
			return buffer;
		}
	}
}
