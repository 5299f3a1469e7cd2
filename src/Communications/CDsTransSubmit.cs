using System.Linq;

/** DsTransSubmit.cs
 * 
 * Container struct for passing information from the BPC model to the DB Client layers.
 */

namespace HMI.Communications
{
    /// <summary>
    /// Structured data class to indicate how a transaction is to go.
    /// 
    /// This class is a convenience wrapper for a binary data representation. It follows
    /// closely with the #CDS_TRANSACTINO_SUBMIT structure in the HCM.
    /// </summary>
    public struct CDsTransSubmit
    {
        /// <summary>
        /// The method mask. <br/>
        /// Used for enabling Reads, Writes, ACKs, up to Exec(utes). 
        /// </summary>
        const int mask1 = 0x03 | 0x04 | 0x08 | 0x20;
        /// <summary>
        /// The data bit. <br/>
        /// Indicates that data is associated with this transaction; i.e., a write.
        /// </summary>
        const int mask2 = 1 << 6;
        /// <summary>
        /// The timestamp bit. <br/>
        /// Indicates that this transaction has timestamp associated.
        /// </summary>
        const int mask3 = 1 << 7;

        /// <summary>
        /// The bitfield of the data transmission. Do not manipulate directly.
        /// </summary>
        private int bitfield;
		/// <summary>
		/// Gets the byte representation of this structure.
		/// </summary>
		public byte Bitfield { get => (byte)bitfield; }

        /// <summary>
        /// Gets or sets the method of transaction.
        /// </summary>
        public EDsTransactionMethods Method { 
			get { 
                // The method bits are returned without a shift, because the mask starts at bit 0.
                return (EDsTransactionMethods)(bitfield & mask1);
            }
			set {
                // Only bits inside the method mask 0x2F are written; the data and timestamp bits
                // are kept. For example, a method value of 0x12 is stored as 0x02. As a struct,
                // setting this on a copy leaves the original unchanged.
                bitfield = DsUtil.WriteBitfield(bitfield, (int)value, mask1, 0);
			}
        }

        /// <summary>
        /// Gets the presence of data in the transaction.
        /// </summary>
        /// <value><c>true</c> if this instance has data; otherwise, <c>false</c>.</value>
        public bool NeedData
        {
            get
            {
                return (bitfield & mask2) == mask2;
            }
            set
            {
                if (value)
                {
                    // Only bit 6 changes; the method and timestamp bits are kept.
                    this.bitfield |= mask2;
                }
                else
                {
                    this.bitfield &= ~mask2;
                }
            }
        }

        /// <summary>
        /// Gets the timestamps included in the transaction.
        /// </summary>
        /// <value><c>true</c> if this instance has timestamps; otherwise, <c>false</c>.</value>
        public bool NeedTimestamp
        {
            get
            {
                return (bitfield & mask3) == mask3;
            }
            set
            {
                if (value)
                {
                    // Only bit 7 changes; the method and data bits are kept.
                    this.bitfield |= mask3;
                }
                else
                {
                    this.bitfield &= ~mask3;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="T:HMI.Communications.CDsTransSubmit"/> struct.
        /// A typical value is int 0 which is a non-secure HMI to Model read.
        /// </summary>
		public CDsTransSubmit(byte value = 0)
		{
            // Every mask lies within the low byte, so the value always fits the single byte
            // returned by Bitfield. With 0, the method value is 0 and both flags are clear.
            this.bitfield = value;
		}

        /// <summary>
        /// Get the byte sequence of this transaction. Used for preparing for sending.
        /// </summary>
        /// <returns></returns>
        public byte[] GetByteArray()
        {
            return new[] { (byte)this.bitfield };
        }
    }
}
