/*
 * Decides whether a file is a zip archive. The file must have a .zip extension (in any case) and
 * hold at least four bytes, and its first four bytes are then passed to IsZipHeader.
 */
using System.IO;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen
{
    public static class FileInfoExtensions
    {
        private const int ZIP_HEADER_LENGTH = 4;

        public static bool IsZipFile(this FileInfo fileInfo)
        {
            if (fileInfo.Extension.Equals(".zip", System.StringComparison.InvariantCultureIgnoreCase) &&
                fileInfo.Length >= ZIP_HEADER_LENGTH)
            {
                // Files that fail the cheap checks are never opened. The file is opened read-only
                // and shared for reading, so other readers are not blocked.
                using (var fs = File.Open(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var buffer = new byte[ZIP_HEADER_LENGTH];
                    fs.Read(buffer, 0, ZIP_HEADER_LENGTH);
                    fs.Close();

                    return buffer.IsZipHeader();
                }
            }
            else
            {
                return false;
            }
        }
    }
}
