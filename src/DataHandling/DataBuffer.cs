/*
 * A fixed-size byte array with a read/write cursor, used to serialize and deserialize numbers in a
 * chosen byte order. Every read and write moves position through Advance, which clamps at the
 * array end and raises endPosition, the high-water mark of bytes touched. Mark and Reset let a
 * reader return to a saved spot, and ExternalReadComplete combines that rewind with dropping the
 * high-water mark. Encode methods check for room first and return false instead of writing
 * partially, whereas Decode methods throw when bytes run out or the order is unsupported.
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
    // </summary>
    public class DataBuffer
    {
        // <summary>
        // Buffer to hold and send data
        // </summary>
        private byte[] buffer;

        // <summary>
        // Position in the buffer where Reads and Writes will occur
        // </summary>
        private int position;

        // <summary>
        // The highest position in the stream where data has been written
        // This differs from 'position', which designates the position where the last read 
        // or write occurred
        // </summary>
        private int endPosition;

        // <summary>
        // Marked position to allow rewinding of the read pointer
        // </summary>
        private int markPosition;

        // <summary>
        // Indicates what the current position is in the buffer to allow retransmitting if necessary
        // </summary>
        public int Position
        {
            // Where the next GetByte or SetByte acts; it stays between 0 and the array length
            // because Advance clamps it.
            get { return position; }
        }

        /// <summary>
        /// High-water mark set by Advance. Reads raise it too, not only writes, and only Clear and
        /// ExternalReadComplete lower it.
        /// </summary>
        public int EndPosition
        {
            get { return endPosition; }
        }

        // <summary>
        // Indicates how many bytes remain in the buffer to prevent reading off the end
        // </summary>
        public int RemainingBytes
        {
            // Measured from position, not endPosition: with a 16-byte array and position 10 this
            // is 6, whatever has been written.
            get { return buffer.Length - position; }
        }

        // <summary>
        // Public read access to the buffer 
        // </summary>
        public byte[] Buffer
        {
            // Returns the internal array itself, so changes made by the caller show up in the
            // buffer.
            get { return buffer; }
        }

        /// <summary>
        /// Unix epoch in UTC, the base for the timestamp methods at the end of the class.
        /// </summary>
        private DateTime UTCBaseTime = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

        // <summary>
        // Constructor initializes buffer.
        // </summary>
        public DataBuffer(int initialSize)
        {
            // Starts with all cursors at 0 on a zeroed array of the given size, which is also the
            // fixed capacity; nothing here grows it.
            position = 0;
            endPosition = 0;
            markPosition = 0;
            buffer = new byte[initialSize];
        }

        // <summary>
        // Constructor initializes buffer from a given buffer.
        // </summary>
        public DataBuffer(byte[] initialBuffer)
        {
            position = 0;
            endPosition = 0;
            markPosition = 0;
            // The array is wrapped, not copied, so caller and buffer share it. endPosition still
            // starts at 0 even if the array already holds data.
            buffer = initialBuffer;
        }

        public void Rewind()
        {
            // Only the cursor moves; endPosition and the mark stay as they are.
            position = 0;
        }

        // <summary>
        // Marks the current position
        // </summary>
        public void Mark()
        {
            // Only one mark is kept; a new Mark overwrites the old one.
            markPosition = position;
        }

        // <summary>
        // Resets the location of the buffer to the last marked position
        // </summary>
        public void Reset()
        {
            position = markPosition;
            // Clearing the mark means a second Reset without a new Mark goes back to the start.
            markPosition = 0;
        }

        // <summary>
        // Clears the internal buffer
        // </summary>
        public void Clear()
        {
            position = 0;
            endPosition = 0;
            markPosition = 0;
            // Besides resetting all cursors, this zeroes every byte, so old data cannot be read
            // back.
            Array.Clear(buffer, 0, buffer.Length);
        }

        public void ExternalReadComplete()
        {
            // Position returns to the last mark, or to 0 if none was set. endPosition becomes 0
            // and grows again only as Advance moves position.
            Reset(); // position
            endPosition = 0;
        }

        public bool IsFull()
        {
            // True once the high-water mark reaches the array length; Advance never sets it beyond
            // that.
            return (endPosition >= buffer.Length);
        }

        // <summary>
        // Sets a single byte in the buffer
        // </summary>
        public void SetByte(byte b)
        {
            // No room check: at position == Length the index throws IndexOutOfRangeException.
            buffer[position] = b;
            Advance(1);
        }

        // <summary>
        // Sets all bytes at the current position
        // </summary>
        public void SetBytes(byte[] b)
        {
            // ConstrainedCopy throws ArgumentException when b does not fit after position; in that
            // case nothing is copied and position does not move.
            Array.ConstrainedCopy(b, 0, buffer, position, b.Length);
            Advance(b.Length);
        }

        // <summary>
        // Returns the current byte and advances the position pointer
        // </summary>
        public byte GetByte()
        {
            // As with SetByte, there is no bounds check; reading at the end throws
            // IndexOutOfRangeException.
            byte ret = buffer[position];
            Advance(1);
            return ret;
        }

        // <summary>
        // Returns a byte array and advances the position pointer
        // </summary>
        public byte[] GetBytes(int count)
        {
            byte[] ret = new byte[count];

            // A short read returns null and leaves position where it was, which the Decode methods
            // turn into an exception.
            if ((position + count) <= buffer.Length)
            {
                Array.ConstrainedCopy(buffer, position, ret, 0, count);
                Advance(count);
                return ret;
            }
            else
            {
                return null;
            }
        }

        // <summary>
        // Copies byte array into a buffer
        // </summary>
        public void CopyBytes(int count, byte[] b, int offset)
        {
            // Unlike GetBytes, a request past the end is silently ignored: b is left untouched and
            // position stays.
            if ((position + count) <= buffer.Length)
            {
                Array.ConstrainedCopy(buffer, position, b, offset, count);
                Advance(count);
            }
        }

        // <summary>
        // Advances the position pointer
        // </summary>
        // <param name="numBytes">Indicates the advancement of the pointer</param>
        public void Advance(int numBytes)
        {
            // Moves are clamped to the array end: with Length 10 and position 8, Advance(4) leaves
            // position at 10 rather than 12.
            if ((position + numBytes) <= buffer.Length)
            {
                position += numBytes;
            }
            else
            {
                position = buffer.Length;
            }

            // endPosition only ever grows here, so moving back with Rewind or Reset never lowers
            // it.
            if (endPosition < position)
            {
                endPosition = position;
            }
        }

        // <summary>
        // Protected helper method to change the byte order
        // </summary>
        // <param name="b">Byte stream from an endpoint</param>
        // <param name="byteOrder">Big or Little Endian system - Little is standard to Windows Mobile systems</param>
        protected bool ReorderBytes(byte[] b, ByteOrder byteOrder)
        {
            // Same mapping as ByteOrderConverter.ReorderBytes, working in place; it maps each
            // layout both ways, so Encode and Decode share it.
            bool hostIsLittleEndian = BitConverter.IsLittleEndian;

            if ((byteOrder == ByteOrder.LittleEndian && hostIsLittleEndian) ||
               (byteOrder == ByteOrder.BigEndian && !hostIsLittleEndian)) {
                return true;
            }

            if (b.Length == 2)
            {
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

                // On a little-endian host the most significant byte goes last; for example,
                // LittleEndianHighWordFirst turns [1,2,3,4] into [3,4,1,2].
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
            } else
            {
                return false;
            }
        }

        public uint DecodeUint(ByteOrder byteOrder)
        {
            // GetBytes advances first, so if the order is then rejected the four bytes are already
            // consumed.
            byte[] b = GetBytes(4);

            if (b == null) {
                throw new Exception("Cannot DecodeUInt: end of buffer reached");
            }

            if (!ReorderBytes(b, byteOrder)) {
                throw new Exception("Cannot DecodeUInt: Invalid ByteOrder specified");
            }

            // BitConverter reads the bytes, which are now in host order; for example, wire bytes
            // [0,0,1,0] in BigEndian give 256.
            return BitConverter.ToUInt32(b, 0);
        }

        public bool EncodeUint(UInt32 value, ByteOrder byteOrder)
        {
            // Room is checked before anything is written, so a false result leaves buffer and
            // position unchanged; the same pattern holds for every Encode method.
            if (RemainingBytes < 4) {
                return false;
            }

            // BitConverter produces host-order bytes, which ReorderBytes turns into the requested
            // wire order: on a little-endian host, 1 with BigEndian becomes [0,0,0,1].
            byte[] bSend = BitConverter.GetBytes(value);

            if (!ReorderBytes(bSend, byteOrder))
                return false;

            SetBytes(bSend);

            return true;
        }

        /// <summary>
        /// Overload without an order; it decodes big-endian.
        /// </summary>
        public Int32 DecodeInt()
        {
            return DecodeInt(ByteOrder.BigEndian);
        }

        public Int32 DecodeInt(ByteOrder byteOrder)
        {
            byte[] b = GetBytes(4);

            if (b == null) {
                throw new Exception("Cannot DecodeInt: end of buffer reached");
            }

            if (!ReorderBytes(b, byteOrder)) {
                throw new Exception("Cannot DecodeInt: Invalid ByteOrder specified");
            }

            return BitConverter.ToInt32(b, 0);
        }

        public bool EncodeInt(Int32 value, ByteOrder byteOrder)
        {
            if (RemainingBytes < 4) {
                return false;
            }

            byte[] bSend = BitConverter.GetBytes(value);

            if (!ReorderBytes(bSend, byteOrder))
                return false;

            SetBytes(bSend);

            return true;
        }

        public float DecodeFloat(ByteOrder byteOrder)
        {
            // The float and double methods carry the raw IEEE 754 bytes; only their order changes.
            byte[] b = GetBytes(4);

            if (b == null)
                throw new Exception("Cannot DecodeFloat: end of buffer reached");
            
            if (!ReorderBytes(b, byteOrder))
                throw new Exception("Cannot DecodeFloat: Invalid ByteOrder specified");

            return BitConverter.ToSingle(b, 0);
        }

        public bool EncodeFloat(float value, ByteOrder byteOrder)
        {
            if (RemainingBytes < 4) {
                return false;
            }

            byte[] bSend = BitConverter.GetBytes(value);

            if (!ReorderBytes(bSend, byteOrder))
                return false;

            SetBytes(bSend);

            return true;
        }

        public long DecodeLong(ByteOrder byteOrder)
        {
            // The 8-byte methods follow the same pattern, using GetBytes(8) and a check for 8
            // remaining bytes.
            byte[] b = GetBytes(8);

            if (b == null)
                throw new Exception("Cannot DecodeLong: end of buffer reached");
            
            if (!ReorderBytes(b, byteOrder))
                throw new Exception("Cannot DecodeLong: Invalid ByteOrder specified");

            return BitConverter.ToInt64(b, 0);
        }

        public bool EncodeLong(long value, ByteOrder byteOrder)
        {
            if (RemainingBytes < 8) {
                return false;
            }

            byte[] bSend = BitConverter.GetBytes(value);

            if (!ReorderBytes(bSend, byteOrder))
                return false;

            SetBytes(bSend);

            return true;
        }

        public ulong DecodeUlong(ByteOrder byteOrder)
        {
            byte[] b = GetBytes(8);

            if (b == null)
                throw new Exception("Cannot DecodeUlong: end of buffer reached");
            
            if (!ReorderBytes(b, byteOrder))
                throw new Exception("Cannot DecodeUlong: Invalid ByteOrder specified");

            return BitConverter.ToUInt64(b, 0);
        }

        public bool EncodeUlong(ulong value, ByteOrder byteOrder)
        {
            if (RemainingBytes < 8) {
                return false;
            }

            byte[] bSend = BitConverter.GetBytes(value);

            if (!ReorderBytes(bSend, byteOrder))
                return false;

            SetBytes(bSend);

            return true;
        }

        public double DecodeDouble(ByteOrder byteOrder)
        {
            byte[] b = GetBytes(8);

            if (b == null)
                throw new Exception("Cannot DecodeDouble: end of buffer reached");
            
            if (!ReorderBytes(b, byteOrder))
                throw new Exception("Cannot DecodeUlong: Invalid ByteOrder specified");

            return BitConverter.ToDouble(b, 0);
        }

        public bool EncodeDouble(double value, ByteOrder byteOrder)
        {
            if (RemainingBytes < 8) {
                return false;
            }

            byte[] bSend = BitConverter.GetBytes(value);

            if (!ReorderBytes(bSend, byteOrder))
                return false;

            SetBytes(bSend);

            return true;
        }

        public short DecodeShort(ByteOrder byteOrder)
        {
            // DecodeShort and DecodeUshort combine the two bytes by hand and accept only BigEndian
            // and LittleEndian; the other orders throw after the two bytes are consumed.
            byte[] b = GetBytes(2);

            if (b == null) {
                throw new Exception("Cannot DecodeShort: end of buffer reached");
            }

            switch (byteOrder)
            {
                case ByteOrder.BigEndian:
                    // For bytes [0x01, 0x02] this gives 0x0102 = 258, and for [0xFF, 0xFE] the
                    // value 0xFFFE wraps to -2 in the short cast.
                    return (short)((b[0] << 8) | b[1]);

                case ByteOrder.LittleEndian:
                    // Little-endian swaps the roles: [0x01, 0x02] gives 0x0201 = 513.
                    return (short)((b[1] << 8) | b[0]);

                default:
                    throw new Exception("Cannot DecodeShort: Invalid ByteOrder specified");
            }
        }

        public bool EncodeShort(Int16 value, ByteOrder byteOrder)
        {
            if (RemainingBytes < 2) {
                return false;
            }

            byte[] bSend = BitConverter.GetBytes(value);

            // For two bytes ReorderBytes accepts only the two plain orders, so a word-swapped
            // order returns false.
            if (!ReorderBytes(bSend, byteOrder))
                return false;

            SetBytes(bSend);
            
            return true;
        }

        public ushort DecodeUshort(ByteOrder byteOrder)
        {
            byte[] b = GetBytes(2);

            if (b == null) {
                throw new Exception("Cannot DecodeUshort: end of buffer reached");
            }

            switch (byteOrder)
            {
                case ByteOrder.BigEndian:
                    // Unsigned, so [0xFF, 0xFE] reads as 65534.
                    return (ushort)((b[0] << 8) | b[1]);

                case ByteOrder.LittleEndian:
                    return (ushort)((b[1] << 8) | b[0]);

                default:
                    throw new Exception("Cannot DecodeUshort: Invalid ByteOrder specified");
            }
        }

        public bool EncodeUshort(UInt16 value, ByteOrder byteOrder)
        {
            if (RemainingBytes < 2) {
                return false;
            }

            // Like EncodeShort, this rejects word-swapped orders with false.
            byte[] bSend = BitConverter.GetBytes(value);

            if (!ReorderBytes(bSend, byteOrder))
                return false;

            SetBytes(bSend);
            
            return true;
        }

        public DateTime DecodeUnixTimestamp(ByteOrder byteOrder)
        {
            // The uint is widened to long so that seconds * TicksPerSecond cannot overflow; the
            // largest value, 4294967295 * 10^7, is about 4.3e16.
            long seconds = this.DecodeUint(byteOrder);

            // A zero timestamp is treated as unset and yields default(DateTime) rather than the
            // epoch.
            if (seconds == 0) {
                return new DateTime();
            }

            // Example: 86400 seconds gives exactly one day after the epoch.
            return UTCBaseTime.Add(new TimeSpan(seconds * TimeSpan.TicksPerSecond));
        }

        public bool EncodeUnixTimestamp(DateTime value, ByteOrder byteOrder)
        {
            // The cast drops fractional seconds, and DateTime subtraction ignores Kind, so the
            // value is read as if it were UTC.
            var seconds = (uint)(value - this.UTCBaseTime).TotalSeconds;

            // EncodeUint checks room and order, so false means nothing was written.
            return this.EncodeUint(seconds, byteOrder);
        }
    }
}
