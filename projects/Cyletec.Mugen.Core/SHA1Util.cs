using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Provides a simple wrapper for basic hashing functions
    /// using configuration safe hashers.
    /// </summary>
    public static class SHA1Util
    {
        private static SHA1 CreateHasher()
        {
            return SHA1.Create();
        }

        /// <summary>
        /// Computes a hash of the provided input.
        /// </summary>
        /// <param name="input">the string to be hashed</param>
        /// <returns>the string-form of the resulting hash</returns>
        public static string SHA1HashString(string input)
        {
            // Null input throws here. The result is 40 lowercase hex characters.
            var buffer = Encoding.UTF8.GetBytes(input);

            SHA1 hasher = SHA1Util.CreateHasher();

            var byteHash = hasher.ComputeHash(buffer);
            hasher.Dispose();
            buffer = null;

            string stringHash = HexStringFromBytes(byteHash);
            byteHash = null;

            return stringHash;
        }

        /// <summary>
        /// Seekable streams are hashed from the start and then put back at their old position.
        /// Non-seekable streams are hashed from where they are and are left consumed.
        /// </summary>
        public static string SHA1HashStream(Stream s)
        {
            // Compute the hash of the fileStream. Because we do this over a stream, we cannot gaurentee any repeatablitliy between
            // loads of the same file. This is because IMA files need to be rewritten multiple times if windows thinks some metadata 
            // or statistics on the file changes. Therefore, it could have a changed hash for a stream. However, is performance benefit 
            // is rather large for this operation. For the same set of ROMs, the update went from 7 seconds to do the hashing, to now 110 ms.

            long position = 0;
            if (s.CanSeek)
            {
                position = s.Position;
                s.Position = 0;
            }

            byte[] hash;

            using (SHA1 hasher = SHA1Util.CreateHasher())
            {
                hash = hasher.ComputeHash(s);
            }

            if (s.CanSeek)
            {
                s.Position = position;
            }

            string stringHash = SHA1Util.HexStringFromBytes(hash);
            hash = null;

            return stringHash;
        }

        /// <summary>
        /// Creates a hex string from the provided input byte array.
        /// </summary>
        /// <param name="bytes">the bytes from which to build the hex string</param>
        /// <returns>the string form of the resulting hex encoding</returns>
        public static string HexStringFromBytes(byte[] bytes)
        {
            // Each byte becomes two lowercase digits, for example 0x0A gives "0a". An empty array
            // gives an empty string.
            var sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                var hex = b.ToString("x2");
                sb.Append(hex);
            }
            return sb.ToString();
        }
    }
}
