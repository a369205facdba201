using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Cyletec.NDI.Infrastructure.IO
{
    /// <summary>
    /// File system operations, placed behind an interface.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// Create a directory if it doesn't already exists
        /// </summary>
        /// <param name="path">Path to directory</param>
        /// <returns>True if the directory create or already exists</returns>
        bool SafeDirectoryCreate(string path);

        /// <summary>
        /// Delete a directory if it exists
        /// </summary>
        /// <param name="path">Path to directory</param>
        /// <returns>True if succeeded or if directory doesn't exist</returns>
        bool SafeDirectoryDelete(string path);

        /// <summary>
        /// Returns if the file exists
        /// </summary>
        /// <param name="path">Path to file</param>
        /// <returns>True if file exists</returns>
        bool FileExists(string path);

        /// <summary>
        /// Get contains of all text files
        /// </summary>
        /// <param name="path">Path to file</param>
        /// <returns>A string containing the entire contents of the file</returns>
        string ReadAllText(string path);

        /// <summary>
        /// Write a string to a file
        /// </summary>
        /// <param name="path">The file to write to</param>
        /// <param name="contents">The string to write</param>
        void WriteAllText(string path, string contents);
    }
}
