/*
 * Holds a 32-bit transaction status word whose meaning depends on bit 0. When Failed is clear, the
 * OK_ properties read the item type (bits 1-3), quality (bits 4-5), access rights (bits 6-7),
 * timestamp and data flags (bits 8 and 9) and a maximum data size (bits 16-23). When Failed is
 * set, the Failed_ properties reinterpret the same word as a code size (bits 1-7), a first code
 * (bits 8-15) and a second code (bits 16-31). The two views overlap, so writing one set of fields
 * changes the values read through the other. Bitfield exports the word as four bytes via
 * BitConverter.
 */
using System;
using HMI.Utils;

namespace HMI.Communications
{
    public struct CDsTransCode
	{
		const int FailedShift = 0;
		const int FailedMask = 1; // 0 = OK, 1 = Failed;
				// 1 byte 1bit
		const int DataTypeMask = 14;
		const int DataTypeShift = 1;
				// 1 byte 3bit
		const int DataQualityMask = 48;
		const int DataQualityShift = 4;
				// 1 byte 2bit
		const int AccessRightsMask = 192;
		const int AccessRightsShift = 6;
				// 1 byte 2bit

		// status upcode bits
		const int HasTimestampMask = 256;
		const int HasTimestampShift = 8;
				// 2 byte 1bit
		const int HasDataMask = 512;
		const int HasDataShift = 9;
				// 2 byte 1bit
		const int DataMaxSizeMask = 16711680;
		const int DataMaxSizeShift = 16;
				// 3 byte 1byte

		// downcode bits
		const int CodeSizeShift = 1;
		const int CodeSizeMask = 254;
				// bits 2-8
				// 1 byte 7 bits

		const int Code1Shift = 8;
		const int Code1Mask = 65280;
				// 2 byte one byte
		const int Code2Shift = 16;
		/// <summary>
		/// This value is 0xFFFF0000, the upper 16 bits. It covers the same bits 16-23 that
		/// OK_DataMaxSize uses.
		/// </summary>
		const int Code2Mask = -65536;
				// 3-4 byte two bytes

		int bitfield;
		/// <summary>
		/// BitConverter uses the machine's byte order, so on little-endian hosts byte 0 holds the
		/// Failed bit and the low fields.
		/// </summary>
		public byte[] Bitfield { get { return BitConverter.GetBytes(bitfield); } }

		public bool Failed // 0 = OK, 1 = Failed;
		{
			get { return (bitfield & FailedMask) == 1; }
			set { bitfield = DsUtil.WriteBitfield(bitfield, value ? 1 : 0, FailedMask, FailedShift); }
		}

		public EDsItemType OK_DataType
		{
			get { return (EDsItemType)DsUtil.GetBitfield(bitfield, DataTypeMask, DataTypeShift); }
			set { bitfield = DsUtil.WriteBitfield(bitfield, (int)value, DataTypeMask, DataTypeShift); }
		}

		public EDsQuality OK_DataQuality
		{
			get { return (EDsQuality)DsUtil.GetBitfield(bitfield, DataQualityMask, DataQualityShift); }
			set { bitfield = DsUtil.WriteBitfield(bitfield, (int)value, DataQualityMask, DataQualityShift); }
		}

		public EDsAccessRights OK_AccessRights
		{
			get { return (EDsAccessRights)DsUtil.GetBitfield(bitfield, AccessRightsMask, AccessRightsShift); }
			set { bitfield = DsUtil.WriteBitfield(bitfield, (int)value, AccessRightsMask, AccessRightsShift); }
		}

		public bool OK_HasTimestamp
		{
			// For example, in 0x00200302 bit 0 is clear, so the status is OK. Bits 8 and 9 are
			// both set, so this property and OK_HasData are true. Bits 16-23 hold 0x20, giving a
			// maximum size of 32.
			get { return (bitfield & HasTimestampMask) == HasTimestampMask; }
			set { bitfield = DsUtil.WriteBitfield(bitfield, value ? 1 : 0, HasTimestampMask, HasTimestampShift); }
		}

		public bool OK_HasData
		{
			get { return (bitfield & HasDataMask) == HasDataMask; }
			set { bitfield = DsUtil.WriteBitfield(bitfield, value ? 1 : 0, HasDataMask, HasDataShift); }
		}

		public int OK_DataMaxSize
		{
			get { return DsUtil.GetBitfield(bitfield, DataMaxSizeMask, DataMaxSizeShift); }
			set { bitfield = DsUtil.WriteBitfield(bitfield, value, DataMaxSizeMask, DataMaxSizeShift); }
		}

		public int Failed_CodeSize
		{
			// The mask 254 covers bits 1-7, which are the same bits as the data type, quality and
			// access-rights fields of the OK view.
			get { return DsUtil.GetBitfield(bitfield, CodeSizeMask, CodeSizeShift); }
			set { bitfield = DsUtil.WriteBitfield(bitfield, value, CodeSizeMask, CodeSizeShift); }
		}

		public EDsTransactionStatusCodes Failed_Code1
		{
			// The mask 65280 covers bits 8-15, the same bits as the timestamp and data flags of
			// the OK view.
			get { return (EDsTransactionStatusCodes)DsUtil.GetBitfield(bitfield, Code1Mask, Code1Shift); }
			set { bitfield = DsUtil.WriteBitfield(bitfield, (int)value, Code1Mask, Code1Shift); }
		}

		public int Failed_Code2
		{
			get { return DsUtil.GetBitfield(bitfield, Code2Mask, Code2Shift); }
			set { bitfield = DsUtil.WriteBitfield(bitfield, value, Code2Mask, Code2Shift); }
		}

		public CDsTransCode(int value = 0)
		{
			bitfield = value;
		}
	}
}
