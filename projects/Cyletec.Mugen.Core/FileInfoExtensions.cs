/*
 * Provides FileInfo helpers: the name with its extension stripped, an uppercase hex SHA-1 of the
 * file's contents, and a ZIP test. The ZIP test requires both a .zip extension and the four-byte
 * header checked by ByteExtensions.IsZipHeader.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    public static class FileInfoExtensions
    {
        public static string GetNameWithoutExtension(this FileInfo fileInfo)
        {
            Argument.ValidateNotNull(() => fileInfo);

            // Extension includes only the last dot onward, so "report.tar.gz" gives "report.tar";
            // a name without an extension is returned whole.
            return fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length);
        }

        public static string ComputeSHA1(this FileInfo file) {
          if(!file.Exists) {
            throw new FileNotFoundException("File not found.", file.Name);
          }
          var sha1 = SHA1.Create();
          byte[] hash;
          using(var fileStrem = file.OpenRead()) {
            hash = sha1.ComputeHash(fileStrem);
          }
          StringBuilder sb = new StringBuilder();
          foreach(byte b in hash) {
            // Each byte becomes two uppercase hex digits, for example 0x0a becomes "0A", so the
            // 20-byte SHA-1 yields 40 characters.
            string temp = b.ToString("x2").ToUpperInvariant();
            sb.Append(temp);
          }
          return sb.ToString();
        }

        public static bool IsZipFile(this FileInfo fileInfo) {
          if(fileInfo.Extension.Equals(".zip", System.StringComparison.InvariantCultureIgnoreCase)
              && fileInfo.Length >= ByteExtensions.ZipHeaderSize) {
            using(FileStream fsSource = File.Open(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read)) {
              byte[] bytes = new byte[ByteExtensions.ZipHeaderSize];
              fsSource.Read(bytes, 0, ByteExtensions.ZipHeaderSize);
              fsSource.Close();

              return bytes.IsZipHeader();
            }
          }
          return false;
        }
    }
}
