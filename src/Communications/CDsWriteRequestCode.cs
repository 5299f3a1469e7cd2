/*
 * Builds the first byte of a write request. Bits 0-2 flag whether data, quality and a timestamp
 * follow, bits 3-5 hold the item type and bits 6-7 hold the quality. Setters pass each field's
 * mask and shift to DsUtil.WriteBitfield, and GetByteArray returns just this byte for the caller
 * to place ahead of the payload.
 */
using HMI.Utils;

namespace HMI.Communications
{
	public struct CDsWriteRequestCode
	{
		// ByteToWrite array contents:
		// Bitfield1
		// WriteData
		// QualityData
		// HMITimestamp
		int bitfield;
		// Bitfield1 has 8 bits:
		const int shift1 = 0;
		const int mask1 = 1; // HasData: 1 bit;
		const int shift2 = 1;
		const int mask2 = 2; // HasQuality: 1 bit;
		const int shift3 = 2;
		const int mask3 = 4; // HasTimestamp: 1 bit; 
		const int shift4 = 3;
		const int mask4 = 56; // DataType: 3 bit;
		const int shift5 = 6;
		const int mask5 = 192; // DataQuality : 2 bit
		public byte Bitfield
		{
			// Casting keeps only the low 8 bits, which covers every mask defined in this struct.
			get { return (byte)(bitfield); }
		}
		public bool HasData
		{
			get { return (bitfield & mask1) == 1; }
			set { bitfield = DsUtil.WriteBitfield(bitfield, value ? 1 : 0, mask1, shift1); }
		}
		public bool HasQuality
		{
			get { return (bitfield & mask2) == 2; }
			set { bitfield = DsUtil.WriteBitfield(bitfield, value ? 1 : 0, mask2, shift2); }
		}
		public bool HasTimestamp
		{
			get { return (bitfield & mask3) == 4; }
			set { bitfield = DsUtil.WriteBitfield(bitfield, value ? 1 : 0, mask3, shift3); }
		}
		public EDsItemType DataType
		{
			// The mask 56 spans three bits, so only item type values 0-7 fit in this field.
			get { return (EDsItemType)DsUtil.GetBitfield(bitfield, mask4, shift4); }
			set { bitfield = DsUtil.WriteBitfield(bitfield, (int)value, mask4, shift4); }
		}
		public EDsQuality DataQuality
		{
			get { return (EDsQuality)DsUtil.GetBitfield(bitfield, mask5, shift5); }
			set { bitfield = DsUtil.WriteBitfield(bitfield, (int)value, mask5, shift5); }
		}

		public CDsWriteRequestCode(byte value = 0)
		{
			bitfield = value;
		}

		public byte[] GetByteArray()
		{
			return new byte[] { Bitfield };
		}
	}
}
