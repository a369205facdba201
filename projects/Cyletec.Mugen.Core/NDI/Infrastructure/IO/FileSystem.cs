/*
 * Implements IFileSystem on the local disk: the directory and existence checks go through
 * FileSystemUtils, while text reads and writes call File directly.
 */
using System.IO;
using Cyletec.Mugen;

namespace Cyletec.NDI.Infrastructure.IO
{
    /// <summary>
    /// <see cref="IFileSystem"/> over the local disk.
    /// </summary>
    public class FileSystem : IFileSystem
    {
        public bool SafeDirectoryCreate(string path) => FileSystemUtils.SafeDirectoryCreate(path);

        public bool SafeDirectoryDelete(string path) => FileSystemUtils.SafeDirectoryDelete(path);

        public bool FileExists(string path) => FileSystemUtils.FileExists(path);

        /// <summary>
        /// File.ReadAllText throws on a missing file, so TryParseJson checks FileExists first and
        /// catches failures.
        /// </summary>
        public string ReadAllText(string path) => File.ReadAllText(path);

        public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);
    }
}
