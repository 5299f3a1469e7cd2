/*
 * Packs subscription flags into one byte: bit 0 marks the subscription active and bit 1 flags an
 * update rate. Setters pass each flag's mask and shift to DsUtil.WriteBitfield, and GetByteArray
 * returns only the low byte.
 */
using HMI.Utils;

namespace HMI.Communications
{
	public struct CDsSubscrParams
	{
		int bitfield;
		// bitfield has 8 bits:
		const int shift1 = 0;
		const int mask1 = 1; // IsActive : 1 bit;
		const int shift2 = 1;
		const int mask2 = 2; // HasUpdateRate: 1 bit;

		public byte Bitfield
		{
			get { return (byte)(bitfield); }
		}

		public bool IsActive
		{
			get { return (bitfield & mask1) == 1; }
			set { bitfield = DsUtil.WriteBitfield(bitfield, value ? 1 : 0, mask1, shift1); }
		}
		public bool HasUpdateRate
		{
			get { return (bitfield & mask2) == 2; }
			set { bitfield = DsUtil.WriteBitfield(bitfield, value ? 1 : 0, mask2, shift2); }
		}

		public CDsSubscrParams(byte value = 0)
		{
			bitfield = value;
		}

		public byte[] GetByteArray()
		{
			return new byte[] { Bitfield };
		}
	}
}
