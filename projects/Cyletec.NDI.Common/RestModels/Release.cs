/*
 * Release resource, the largest AtomicEntity, tied to one family by FamilyId. It carries optional
 * install and uninstall command ids and paired id lists for install and runtime dependencies,
 * explicit compatibility and add-ons. It also holds nested ReleaseFile records, category,
 * platform, locale, region and role ids, and a list of masterable date ranges with notes.
 * ReleaseFile is a lightweight file record whose Href is stored rather than computed.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.RestModels
{
    public class Release : AtomicEntity
    {
        public IList<int> RegionIds { get; set; }

        public bool IsDeprecated { get; set; }
        public string InstallDirectory { get; set; }
        public int FamilyId { get; set; }
        /// <summary>
        /// Both command ids are nullable, so a release may have neither command, either one or
        /// both.
        /// </summary>
        public int? InstallCommandId { get; set; }
        public int? UninstallCommandId { get; set; }

        /// <summary>
        /// Each link kind appears as two id lists, one for each direction of the relationship.
        /// </summary>
        public IList<int> InstallDependencyIds { get; set; }

        public IList<int> InstallDependentReleaseIds { get; set; }

        public IList<int> RuntimeDependencyIds { get; set; }

        public IList<int> RuntimeDependentReleaseIds { get; set; }
        public IList<int> ExplicitCompatibilityIds { get; set; }

        public IList<int> ExplicitCompatibleReleaseIds { get; set; }

        public IList<int> AddOnIds { get; set; }

        public IList<int> AddOnToIds { get; set; }

        // child nodes
        public IList<ReleaseFile> Files { get; set; }

        public string PackagingFormat { get; set; }
        public IList<int> CategoryIds { get; set; }
        public string Version { get; set; }
        public IList<int> PlatformIds { get; set; }
        public bool IsPreRelease { get; set; }
        public bool IsInternal { get; set; }
        public IList<int> LocaleIds { get; set; }
        public IList<int> RoleIds { get; set; }
        /// <summary>
        /// This is a concrete List, and its entries compare by value through MasterableEntry's
        /// IEquatable implementation. List.Contains, IndexOf and Remove therefore match equal
        /// ranges, not only the same instances.
        /// </summary>
        public List<MasterableEntry> MasterableCondition { get; set; }
        public IDictionary<string, string> MasterableNotes { get; set; }
    }

    public class ReleaseFile : IResource
    {
        public int Id { get; set; }
        public int Ordinal { get; set; }
        public string FileName { get; set; }
        public string FileKey { get; set; }
        public long Length { get; set; }
        /// <summary>
        /// Unlike the other resources, this Href has a setter and is not derived from Id.
        /// </summary>
        public string Href { get; set; }
    }
}
