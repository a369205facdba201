using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Provides extension methods to <see cref="ZipArchive"/>.
    /// </summary>
    public static class ZipArchiveExtensions
    {
        /// <summary>
        /// Extracts the contents of the archive to the specified directory.
        /// </summary>
        /// <param name="archive">The archive to extract from.</param>
        /// <param name="destinationDirectoryName">The directory to extract the archive to.</param>
        /// <param name="overwrite">Whether the operation should overwrite existing files.</param>
        /// <param name="cancellationToken">A token to cancel the operation.</param>
        /// <param name="progress">Action to perform to report progress.</param>
        public static void ExtractToDirectory(this ZipArchive archive, string destinationDirectoryName, bool overwrite, CancellationToken cancellationToken = default, Action<int> progress = null)
        {
            // If it wasn't requested to overwrite, let the extract method do its thing.
            if (!overwrite)
            {
                archive.ExtractToDirectory(destinationDirectoryName);
                return;
            }

            // Create the destination directory.
            string destinationDirFullPath = Directory.CreateDirectory(destinationDirectoryName).FullName;
            // Directory.CreateDirectory returns a path without a trailing separator, so one is
            // appended; otherwise a sibling such as "C:\out2" would pass the prefix check against
            // "C:\out".
            if (!destinationDirFullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                destinationDirFullPath += Path.DirectorySeparatorChar;
            }

            // Track progress.
            int currentItem = 0;
            // Entry count is read once; an empty archive never enters the loop, so the division
            // below never sees zero.
            int totalItems = archive.Entries.Count;

            // Extract all entries, overwriting existing ones.
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Progress runs from 1 to 100 in integer percent, e.g. entry 3 of 8 reports
                // 100*3/8 = 37.
                progress?.Invoke(100 * ++currentItem / totalItems);

                // GetFullPath collapses ".." segments in the entry name, so the prefix check below
                // sees the real target location.
                string entryFullPath = Path.GetFullPath(Path.Combine(destinationDirFullPath, entry.FullName));

                // Ordinal match is safest, case-sensitive volumes can be mounted within volumes that are case-insensitive.
                if (!entryFullPath.StartsWith(destinationDirFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    // The entry resolves outside the destination, so extraction stops with an
                    // IOException instead of writing there.
                    throw new IOException($"Trying to extract file outside of destination directory. See this link for more info: https://snyk.io/research/zip-slip-vulnerability");
                }

                string directoryPath = Path.GetDirectoryName(entryFullPath);

                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // An entry with an empty Name is a directory entry, so only its folder is created
                // and nothing is extracted.
                if (string.IsNullOrEmpty(entry.Name))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(entryFullPath));
                }
                else
                {
                    // The entry overwrites any file that already exists at the target path.
                    entry.ExtractToFile(entryFullPath, true);
                }
            }
        }
    }
}
