/*
 * Stored file resource that extends AtomicEntity with name, key, byte length and extension, the
 * releases and optional family it belongs to, release text fields and an optional compatibility
 * family and version.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.RestModels
{
    public class File : AtomicEntity
    {
        public string FileName { get; set; }
        public string FileKey { get; set; }
        public long Length { get; set; }
        public int DeepestPath { get; set; }
        public IList<int> ReleaseIds { get; set; }
        public string FileExtension { get; set; }
        public int? FamilyId { get; set; }

        /// <summary>
        /// These release text fields travel with the file next to ReleaseIds, so no separate
        /// release lookup is needed.
        /// </summary>
        public IDictionary<string, string> ReleaseNames { get; set; }
        public string ReleaseVersion { get; set; }
        public IDictionary<string, string> ReleaseDescriptions { get; set; }

        /// <summary>
        /// Both compatibility fields are nullable, so either may be absent.
        /// </summary>
        public int? CompatibilityFamilyId { get; set; }
        public string CompatibilityVersion { get; set; }

        public string InstallDirectory { get; set; }
    }
}
