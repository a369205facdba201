/*
 * Checks whether a byte array starts with the four-byte zip signature, and compares two byte
 * arrays for equal content.
 */
namespace Cyletec.NDI.Utilities.Extensions
{
    public static class ByteExtensions
    {
        public const int ZipHeaderSize = 0x04;

        public static bool IsZipHeader(this byte[] fewBytes)
        {
            // Null or fewer than four bytes returns false rather than throwing, so a short file
            // prefix can be passed as is.
            if (fewBytes == null || fewBytes.Length < ZipHeaderSize) // zip's header
                return false;

            // Zip header: 50 4B 03 04, 0x04034b50 (little endian)
            return (fewBytes[0] == 0x50 && fewBytes[1] == 0x4B && fewBytes[2] == 0x03 && fewBytes[3] == 0x04);
        }

        /// <summary>
        /// Returns true only for equal content, not an ordering; two nulls also give false, and
        /// arrays differing only in length stop before the loop.
        /// </summary>
        public static bool CompareTo(this byte[] x, byte[] y)
        {
            if (x == null || y == null) 
                return false;
            if (x.Length != y.Length) 
                return false;

            for (int idx = 0; idx < x.Length; idx++)
            {
                if (x[idx] != y[idx]) 
                    return false;
            }

            return true;
        }
    }
}
