using System.IO;
using Cyletec.Zarf.v1;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents a Zarf file, its SHA1 and  deepest path detected in the Zarf's 'deploy/bin' directory.
    /// </summary>
    public class ZarfSource
    {
        /// <summary>
        /// The archive file on disk; its path becomes the release file URL.
        /// </summary>
        public FileInfo ZarfFile { get; set; }

        /// <summary>
        /// Gets or sets the Zarf object.
        /// </summary>
        /// <value>The Zarf object.</value>
        public Cyletec.Zarf.v1.Zarf Zarf { get; set; }
        
        /// <summary>
        /// Gets or sets the SHA-1 as a string.
        /// </summary>
        /// <value>The SHA-1 as a string.</value>
        public string Sha1 { get; set; }

        /// <summary>
        /// Gets or sets the deepest path in the Zarf file's deploy directory
        /// </summary>
        /// <value>Deepest path length in the Zarf deploy directory.</value>
        public int DeepestPath { get; set; }
    }
}
