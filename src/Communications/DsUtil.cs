/*
 * Writes or reads a masked bit range in an int; on write, bits outside the mask keep their values.
 */
namespace HMI.Communications
{
    static class DsUtil
    {
        internal static int WriteBitfield(int dest, int src, int mask, int shift)
        {
            return (dest & ~(mask)) | ((src << shift) & mask);
        }

        internal static int GetBitfield(int src, int mask, int shift)
        {
            return (src & mask) >> shift;
        }
    }
}
