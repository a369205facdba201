/*
 * Decides whether a file is a zip archive from its extension, its length and its first four bytes.
 */
using System;
using System.IO;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen
{
	public static class FileInfoExtensions
	{
		public static bool IsZipFile(this FileInfo fileInfo)
		{
            // The cheap checks run first, so the file is opened only for a .zip name that is at
            // least four bytes long.
            return fileInfo.Extension.Equals(".zip", StringComparison.InvariantCultureIgnoreCase) && fileInfo.Length >= 4 && GetHeader(fileInfo).IsZipHeader();
		}

        private static byte[] GetHeader(FileInfo fileInfo)
		{
			var header = new byte[4];

			using (var stream = File.Open(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				stream.Read(header, 0, 4);
				stream.Close();
			}

			return header;
		}
    }
}
