/*
 * Computes lowercase hexadecimal SHA-1 digests of strings, hashed as their UTF-8 bytes, and of
 * streams. Each call takes its SHA1 instance from one shared pool and returns it afterwards, so
 * instances are reused across calls.
 */
using System.Security.Cryptography;
using System.Text;
using Cyletec.NDI.Utilities;

namespace Cyletec.DevInterface.DirScanner
{
   public static class SHA1Util
    {
        private static System.Collections.Concurrent.ObjectPool<SHA1> s_sha_pool = new System.Collections.Concurrent.ObjectPool<SHA1>(() => SHA1.Create());

        public static string SHA1HashString(string input)
        {
            var buffer = System.Text.Encoding.UTF8.GetBytes(input);

            SHA1 algorithm = s_sha_pool.GetObject();
            // Resets any state left from the instance's previous use before hashing.
            algorithm.Initialize();

            var hash = algorithm.ComputeHash(buffer);
            buffer = null;

            s_sha_pool.PutObject(algorithm);
            algorithm = null;
            return HexStringFromBytes(hash);
        }

        public static string SHA1HashStream(System.IO.Stream s)
        {
            // A seekable stream is hashed from its start, and its position is restored afterwards.
            // A non-seekable stream is hashed from its current position to its end.
            long origPos = 0;
            if (s.CanSeek)
            {
                origPos = s.Position;
                s.Position = 0;
            }

            SHA1 algorithm = s_sha_pool.GetObject();
            algorithm.Initialize();
            var hash = algorithm.ComputeHash(s);

            s_sha_pool.PutObject(algorithm);
            algorithm = null;

            if (s.CanSeek)
            {
                s.Position = origPos;
            }

            return HexStringFromBytes(hash);
        }

        public static string HexStringFromBytes(byte[] bytes)
        {

            var sb = new StringBuilder();
            // Each byte becomes two digits, so 0x0A,0xFF gives "0aff"; a 20-byte SHA-1 digest
            // gives 40 characters.
            foreach (byte b in bytes)
            {
                var hex = b.ToString("x2");
                sb.Append(hex);
            }
            return sb.ToString();
        }
    }
}
