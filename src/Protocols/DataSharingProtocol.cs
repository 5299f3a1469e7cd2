using System;
using System.Text;
using HMI.Core;
using HMI.DataHandling;
using HMI.Utils;

namespace HMI.Protocols
{
	/// <summary>
	/// Data sharing protocol. Helpers for reading the DataSharing protocol's data types from a buffer.
	/// </summary>
	public class DataSharingProtocol : Protocol
	{
		/// <summary>
		/// Adds nothing beyond the base constructor; the helpers below are static and need no
		/// instance.
		/// </summary>
		public DataSharingProtocol (CoreStruct coreStruct) : base(coreStruct)
		{
		}

		/// <summary>
		/// Reads a DS String from buffer.
		/// </summary>
		/// <returns>The ds string from buffer.</returns>
		/// <param name="buffer">Buffer.</param>
		public static string ReadDsStringFromBuffer(DataBuffer buffer)
		{
			// A DS string is a big-endian ushort count of UTF-16 code units, then the units
			// themselves. For example, a count of 3 reads 6 bytes.
			ushort strLen = buffer.DecodeUshort(ByteOrder.BigEndian);
			byte[] bytes = buffer.GetBytes(strLen*2);
			return Encoding.BigEndianUnicode.GetString(bytes);
		}

		/// <summary>
		/// Reads a DS String array from buffer.
		/// </summary>
		/// <returns>The ds string array from buffer.</returns>
		/// <param name="buff">Buff.</param>
		public static string[] ReadDsStringArrayFromBuffer(DataBuffer buff)
		{
			// The element count is a big-endian 16-bit prefix, and each element is a DS string
			// read in order.
			string[] returnArray = new string[buff.DecodeUshort(ByteOrder.BigEndian)];

			for (int i=0; i<returnArray.Length; i++)
			{
				returnArray[i] = DataSharingProtocol.ReadDsStringFromBuffer(buff);
			}

			return returnArray;
		}

		public static byte[] GetByteArray(DataBuffer buff)
		{
			// Unlike a DS string, this length is in bytes rather than doubled, so a prefix of 3
			// reads exactly 3 bytes.
			ushort len = buff.DecodeUshort(ByteOrder.BigEndian);
			return buff.GetBytes(len);
		}

		/// <summary>
		/// Advances buffer past a DS String.
		/// </summary>
		/// <param name="buff">Buff.</param>
		public static void AdvanceBufferPastDsString(DataBuffer buff)
		{
			// This must consume the same bytes as ReadDsStringFromBuffer (prefix plus twice the
			// count) so later fields stay aligned.
			ushort strLen = buff.DecodeUshort(ByteOrder.BigEndian);
			buff.Advance(strLen*2);
		}

		/// <summary>
		/// Advances buffer past a DS String array.
		/// </summary>
		/// <param name="buff">Buff.</param>
		public static void AdvanceBufferPastDsStringArray(DataBuffer buff)
		{
			// Strings vary in length, so each one is skipped in turn after the count prefix.
			ushort arrSize = buff.DecodeUshort(ByteOrder.BigEndian);

			for (int i=0; i<arrSize; i++)
			{
				AdvanceBufferPastDsString(buff);
			}
		}

		/// <summary>
		/// Advances buffer past a byte array.
		/// </summary>
		/// <param name="buff">Buff.</param>
		public static void AdvanceBufferPastByteArray(DataBuffer buff)
		{
			ushort len = buff.DecodeUshort(ByteOrder.BigEndian);
			buff.Advance(len);
		}
	}
}
