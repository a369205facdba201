using System.IO;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents a file specified in a Zarf file.
    /// </summary>
    public class ZarfFile: IFile
    {
        // ReSharper disable once InconsistentNaming
        private FileInfo zarfFile;
        // ReSharper disable once InconsistentNaming
        private string sha1;

        /// <summary>
        /// Initializes a new instance of the ZarfFile class based on a <see cref="FileInfo"/>.
        /// </summary>
        /// <param name="zarfFile">The FileInfo object.</param>
        /// <param name="sha1">The SHA1 represented as a string.</param>
        public ZarfFile(FileInfo zarfFile, string sha1)
        {
            // The SHA1 is taken as computed by the caller and never checked against the file here.
            this.zarfFile = zarfFile;
            this.sha1 = sha1;
        }

        /// <inheritdoc />
        public string FileName
        {
            // Length reads the file on each call, so it throws if the file has been moved or
            // deleted since.
            get { return this.zarfFile.Name; }
        }

        /// <inheritdoc />
        public long Length => this.zarfFile.Length;

        /// <inheritdoc />
        public string SHA1
        {
            get { return this.sha1; }
        }

        /// <inheritdoc />
        public string Url
        {
            // The URL is a local full path, not a web address.
            get { return this.zarfFile.FullName; }
        }
    }
}
