using HMI.DataHandling;

namespace HMI.Variables
{
    /// <summary>
    /// Base for device-specific register addresses. The capability flags below default to false,
    /// and only subclasses can set them. A subclass that never sets them reports no address
    /// calculations and not read-only, so writable.
    /// </summary>
    public abstract class RegisterAddress
    {
        public string Address { get; set; }
        public int BitLength { get; set; }
        public int BitOffset { get; set; }
        public int ByteLength { get; set; }
        public DataType DataType { get; set; }
        protected bool supportsAddressCalculations;
        public bool SupportsAddressCalculations { get { return supportsAddressCalculations; } }
        protected bool isReadOnly;
        public bool IsReadOnly { get { return isReadOnly; } }
        protected bool isWriteOnly;
        public bool IsWritable { get { return !isReadOnly; } }

        public RegisterAddress(string address, DataType dataType)
        {
            Address = address;
            DataType = dataType;
        }

        /// <summary>
        /// Each device's address kind decides which address strings it accepts.
        /// </summary>
        public abstract bool IsValid();
        /// <summary>Creates a new address object of the same type with an offset from this address</summary>
        /// <param name="offset">A positive offset of the raw memory address or register address</param>
        public abstract RegisterAddress CalculateNewAddressWithOffset(int offset);
    }
}
