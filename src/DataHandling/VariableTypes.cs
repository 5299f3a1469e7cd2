/*
 * Enums that describe how a data value is typed and stored: its type, numeric and sign format,
 * string encoding and byte order.
 */
namespace HMI.DataHandling
{
    public enum DataType
    {
        BOOL = 0,
        Integer = 1,
        INT = 2,
        UINT = 3,
        DINT = 4,
        UDINT = 5,
        REAL = 6,
        STRING = 7,
    };

    public enum DataFormat
    {
        Binary = 0,
        BCD = 1
    };

    public enum SignFormat
    {
        TwosComplement = 0,
        MSB = 1,
        Unsigned = 2

    };

    public enum StringFormat
    {
        ASCII = 0,
        UTF8 = 1,
        UTF16 = 2,
        Shift_JIS = 3
    };

    /// <summary>
    /// Several names share a value. BigEndianHighWordFirst equals BigEndian and
    /// LittleEndianLowWordFirst equals LittleEndian, so ToString on 1 or 2 may return either name.
    /// </summary>
    public enum ByteOrder
    {
        BigEndian = 1,
        BigEndianLowWordFirst = 3,
        BigEndianHighWordFirst = 1,   //same as bigendian
        LittleEndian = 2,
        LittleEndianLowWordFirst = 2,     //same as litendian
        LittleEndianHighWordFirst = 4

    };
}
