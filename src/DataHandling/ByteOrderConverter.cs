/*
 * Converts numbers to and from byte arrays in a requested wire byte order, including two
 * word-swapped layouts. Every Encode method takes BitConverter's host-order bytes and runs them
 * through ReorderBytes, returning null when the order does not fit the value's size. The Decode
 * methods copy four bytes from a given index and apply the same reordering before converting.
 * ReorderBytes works in place and maps each layout both ways, so one routine serves both
 * directions.
 */
using System;
using System.Text;

/************************
 *  SERIALIZER
 * *********************/
namespace HMI.DataHandling
{
	// <summary>
	// This buffer will change the byte order for transmission over the Net based on the BIG or LITTLE Endian.
	// Made Static to save resources
	// </summary>
	public static class ByteOrderConverter
	{
		// <summary>
		// Private helper method to change the byte order
		// </summary>
		// <param name="b">Byte stream from an endpoint</param>
		// <param name="byteOrder">Big or Little Endian system - Little is standard to Windows Mobile systems</param>
		static bool ReorderBytes(byte[] b, ByteOrder byteOrder)
		{
		    bool hostIsLittleEndian = BitConverter.IsLittleEndian;

			// When the wire order already equals host order the bytes are left as they are; for
			// example, LittleEndian on a little-endian host returns true untouched.
			if ((byteOrder == ByteOrder.LittleEndian && hostIsLittleEndian)	||
				(byteOrder == ByteOrder.BigEndian && !hostIsLittleEndian)) {
				return true;
			}

			if (b.Length == 2)
			{
				// Two bytes support only plain big or little endian, which here always means a
				// swap because the matching case returned above; word-swapped orders give false.
				if (byteOrder == ByteOrder.BigEndian || byteOrder == ByteOrder.LittleEndian)
				{
					byte temp = b[0];
					b[0] = b[1];
					b[1] = temp;
					return true;
				}
				else
				{
					return false;
				}
			}
			else if (b.Length == 4)
			{
				byte b1, b2, b3, b4;

				// The switch reads the source bytes into b1..b4 with the most significant first,
				// and the writes below lay them out in host order.
				switch (byteOrder)
				{
				case ByteOrder.BigEndian:
					b1 = b[0];
					b2 = b[1];
					b3 = b[2];
					b4 = b[3];
					break;
				case ByteOrder.LittleEndian:
					b1 = b[3];
					b2 = b[2];
					b3 = b[1];
					b4 = b[0];
					break;
				case ByteOrder.LittleEndianHighWordFirst:
					b1 = b[1];
					b2 = b[0];
					b3 = b[3];
					b4 = b[2];
					break;
				case ByteOrder.BigEndianLowWordFirst:
					b1 = b[2];
					b2 = b[3];
					b3 = b[0];
					b4 = b[1];
					break;
				default:
					return false;
				}

			    // Worked on a little-endian host: [1,2,3,4] becomes [4,3,2,1] for BigEndian,
			    // [3,4,1,2] for LittleEndianHighWordFirst and [2,1,4,3] for BigEndianLowWordFirst.
			    if (hostIsLittleEndian) {
					b[0] = b4;
					b[1] = b3;
					b[2] = b2;
					b[3] = b1;
				} else {
					b[0] = b1;
					b[1] = b2;
					b[2] = b3;
					b[3] = b4;
				}

				return true;
			}
			else if (b.Length == 8)
			{
				byte b1, b2, b3, b4, b5, b6, b7, b8;

				switch (byteOrder)
				{
				case ByteOrder.BigEndian:
					b1 = b[0];
					b2 = b[1];
					b3 = b[2];
					b4 = b[3];
					b5 = b[4];
					b6 = b[5];
					b7 = b[6];
					b8 = b[7];
					break;
				case ByteOrder.LittleEndian:
					b1 = b[7];
					b2 = b[6];
					b3 = b[5];
					b4 = b[4];
					b5 = b[3];
					b6 = b[2];
					b7 = b[1];
					b8 = b[0];
					break;
				case ByteOrder.LittleEndianHighWordFirst:
					b1 = b[1];
					b2 = b[0];
					b3 = b[3];
					b4 = b[2];
					b5 = b[5];
					b6 = b[4];
					b7 = b[7];
					b8 = b[6];
					break;
				case ByteOrder.BigEndianLowWordFirst:
					b1 = b[6];
					b2 = b[7];
					b3 = b[4];
					b4 = b[5];
					b5 = b[2];
					b6 = b[3];
					b7 = b[0];
					b8 = b[1];
					break;
				default:
					return false;
				}

                // For eight bytes on a little-endian host, LittleEndianHighWordFirst reverses the
                // order of the four 2-byte words ([0..7] becomes [6,7,4,5,2,3,0,1]), and
                // BigEndianLowWordFirst swaps the bytes inside each word.
                if (hostIsLittleEndian) {
					b[0] = b8;
					b[1] = b7;
					b[2] = b6;
					b[3] = b5;
					b[4] = b4;
					b[5] = b3;
					b[6] = b2;
					b[7] = b1;
				} else {
					b[0] = b1;
					b[1] = b2;
					b[2] = b3;
					b[3] = b4;
					b[4] = b5;
					b[5] = b6;
					b[6] = b7;
					b[7] = b8;
				}

				return true;
			} 
			else
			{
				// Any other length, such as 1 or 3, is rejected.
				return false;
			}
		}

		/// <summary>
		/// Swaps each adjacent pair in place, e.g. [1,2,3,4] to [2,1,4,3]. The length must be even,
		/// since an odd length makes data[index+1] throw IndexOutOfRangeException on the last byte.
		/// </summary>
		public static void SwapBytes(byte[] data)
		{
			for (int index = 0; index < data.Length; index += 2) 
			{
				byte tempb = data[index];
				data[index] = data[index+1];
				data[index+1] = tempb;
			}
		}

		public static uint DecodeUint(byte[] b, ByteOrder byteOrder, int index = 0)
		{
			if (b == null)
				throw new Exception("Cannot DecodeUInt: end of buffer reached");

			// Copying into a new array leaves the caller's buffer unchanged; Array.Copy throws
			// ArgumentException if fewer than four bytes follow index.
			byte[] bigEndb = new byte[4];
			Array.Copy(b, index, bigEndb, 0, 4);

			if (!ReorderBytes (bigEndb, byteOrder))
				throw new Exception("Cannot DecodeUInt: Invalid ByteOrder specified");

			return BitConverter.ToUInt32(bigEndb, 0);
		}

		public static byte[] EncodeUint(UInt32 value, ByteOrder byteOrder)
		{
			byte[] bSend = BitConverter.GetBytes(value);

			// A null result means the order is not supported for this size. The same holds for
			// every Encode method below, for instance EncodeShort with a word-swapped order.
			if (!ReorderBytes(bSend, byteOrder))
				return null;

			return bSend;
		}
			
		public static Int32 DecodeInt(byte[] b, ByteOrder byteOrder, int index = 0)
		{
			if (b == null)
				throw new Exception("Cannot DecodeInt: end of buffer reached");

			byte[] bigEndb = new byte[4];
			Array.Copy(b, index, bigEndb, 0, 4);

			if (!ReorderBytes (bigEndb, byteOrder))
				throw new Exception("Cannot DecodeInt: Invalid ByteOrder specified");

			return BitConverter.ToInt32(bigEndb, 0);
		}

		public static byte[] EncodeInt(Int32 value, ByteOrder byteOrder)
		{
			byte[] bSend = BitConverter.GetBytes(value);

			if (!ReorderBytes(bSend, byteOrder))
				return null;

			return bSend;
		}

		public static byte[] EncodeFloat(float value, ByteOrder byteOrder)
		{
			byte[] bSend = BitConverter.GetBytes(value);

			if (!ReorderBytes(bSend, byteOrder))
				return null;

			return bSend;
		}

		public static byte[] EncodeLong(long value, ByteOrder byteOrder)
		{
			byte[] bSend = BitConverter.GetBytes(value);

			if (!ReorderBytes(bSend, byteOrder))
				return null;

			return bSend;
		}

		public static byte[] EncodeUlong(ulong value, ByteOrder byteOrder)
		{
			byte[] bSend = BitConverter.GetBytes(value);

			if (!ReorderBytes(bSend, byteOrder))
				return null;

			return bSend;
		}

		public static byte[] EncodeDouble(double value, ByteOrder byteOrder)
		{
			byte[] bSend = BitConverter.GetBytes(value);

			if (!ReorderBytes(bSend, byteOrder))
				return null;

			return bSend;
		}

		public static byte[] EncodeShort(Int16 value, ByteOrder byteOrder)
		{
			byte[] bSend = BitConverter.GetBytes(value);

			if (!ReorderBytes(bSend, byteOrder))
				return null;

			return bSend;
		}

		public static byte[] EncodeUshort(UInt16 value, ByteOrder byteOrder)
		{
			byte[] bSend = BitConverter.GetBytes(value);

			if (!ReorderBytes(bSend, byteOrder))
				return null;

			return bSend;
		}
	}
}
