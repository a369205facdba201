/*
 * FileInfo helpers that return the file name without its extension, and the SHA-1 of the file's
 * contents as a hex string.
 */
namespace Cyletec.NDI.Utilities.Extensions
{
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    public static class FileInfoExtensions
    {
        public static string GetNameWithoutExtension(this FileInfo fileInfo)
        {
            Argument.ValidateNotNull(() => fileInfo);

            return Path.GetFileNameWithoutExtension(fileInfo.Name);
        }

        public static string ComputeSHA1(this FileInfo file)
        {
            // A missing file fails before any stream is opened.
            if (!file.Exists)
            {
                throw new FileNotFoundException("File not found.", file.Name);
            }

            var sha1 = SHA1.Create();
            byte[] hashBytes;
            using (var fs = file.OpenRead())
            {
                hashBytes = sha1.ComputeHash(fs);
            }

            var sb = new StringBuilder();
            foreach (var val in hashBytes)
            {
                // Each byte becomes two uppercase hex digits, so the byte 10 gives "0A" and the
                // whole SHA-1 hash gives 40 characters.
                var formattedVal = val.ToString("x2").ToUpperInvariant();
                sb.Append(formattedVal);
            }

            return sb.ToString();
        }
    }
}
