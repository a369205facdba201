using System;
using System.Collections.Generic;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents a family specified in a Zarf file.
    /// </summary>
    public class ZarfFamily: Cyletec.NDI.Common.Models.IFamily
    {
        /// <summary>
        /// Gets or sets the family key.
        /// </summary>
        /// <value>
        /// The family key. This value is populated into the Manifest.
        /// </value>
        public string FamilyKey { get; set; }

        /// <inheritdoc />
        public Guid Guid { get; set; }

        /// <inheritdoc />
        public string InstallDirectory => string.Empty;

        /// <inheritdoc />
        public bool IsDeprecated => false;

        /// <inheritdoc />
        public bool IsGlobal { get; set; }

        /// <inheritdoc />
        public int Order { get; set; }

        /// <inheritdoc />
        public int ServerVersion => 0;

        /// <inheritdoc />
        public FamilyAttributes Attributes { get; set; }

        /// <inheritdoc />
        public string GetDescription(string locale)
        {
            // Falls back to the Guid text when no key was given, as families found by FamilyId
            // alone have no key.
            return FamilyKey ?? Guid.ToString();
        }

        /// <inheritdoc />
        public string GetName(string locale)
        {
            return FamilyKey ?? Guid.ToString();
        }

        /// <inheritdoc />
        public string GetEULA(string locale)
        {
            // The EULA text is the same key or Guid fallback, not an agreement text.
            return FamilyKey ?? Guid.ToString();
        }

        /// <inheritdoc />
        public IEnumerable<Cyletec.NDI.Common.Models.IOption> GetOptions()
        {
            return Options;
        }

        /// <inheritdoc />
        public IEnumerable<Cyletec.NDI.Common.Models.IRelease> GetReleases()
        {
            // Every capability check returns true, so a local family never blocks uninstall,
            // reinstall, rollback or best-release lookup.
            return Releases;
        }

        /// <inheritdoc />
        public bool CanUninstallInstalledPackage()
        {
            return true;
        }

        /// <inheritdoc />
        public bool CanReinstallInstalledPackage()
        {
            return true;
        }

        /// <inheritdoc />
        public bool CanRollbackInstalledPackage()
        {
            return true;
        }

        /// <inheritdoc />
        public bool CanGetBestReleaseForInstalledPackage()
        {
            return true;
        }

        /// <summary>
        /// Represents the collection of options belonging to this category.
        /// </summary>
        public List<Cyletec.NDI.Common.Models.IOption> Options = new List<Cyletec.NDI.Common.Models.IOption>();

        /// <summary>
        /// Represents the collection of releases found in this family.
        /// </summary>
        public List<ZarfRelease> Releases = new List<ZarfRelease>();
    }
}
