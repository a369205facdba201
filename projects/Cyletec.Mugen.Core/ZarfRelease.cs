using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;
using Cyletec.Zarf;
using Cyletec.Zarf.v1;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents a release specified in a Zarf file.
    /// </summary>
    // ReSharper disable once UnusedMember.Global
    public class ZarfRelease: Cyletec.NDI.Common.Models.IRelease
    {
        /// <inheritdoc />
        public ReleaseAttributes Attributes
        {
            get
            {
                var attributes = ReleaseAttributes.None;

                // Needs Family to be set first; reading Attributes or IsGlobal before linking
                // throws.
                if (this.GetFamily().IsGlobal)
                {
                    attributes |= ReleaseAttributes.GlobalRelease;
                }

                return attributes;
            }
        }

        /// <summary>
        /// Represents the Family to which this release belongs.
        /// </summary>
        public ZarfFamily Family;

        /// <summary>
        /// Gets or sets the deepest path length in the Zarf file's deploy directory
        /// </summary>
        /// <value>Deepest path length in the Zarf deploy directory.</value>
        public int DeepestPathLength { get; set; }

        /// <inheritdoc />
        public Guid Guid { get; set; }

        /// <inheritdoc />
        public string InstallCommandLineArgs => string.Empty;

        /// <inheritdoc />
        public string InstallDirectory
        {
            get
            {
                return this.zarf.NdiInstructionsJson.InstallDirectory;
            }

            set
            {
                // The directory comes from the package instructions and cannot be overridden.
                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        public bool IsCancelable => true;

        /// <inheritdoc />
        public bool IsCoreRelease => this.Family.Options.Any(o => o.GetCategory().Guid == Cyletec.NDI.Common.Constants.Categories.SDK);

        /// <inheritdoc />
        public bool IsDeprecated => false;

        /// <inheritdoc />
        public bool IsGlobal => this.GetFamily().IsGlobal;

        /// <inheritdoc />
        public int Order { get; set; }

        /// <inheritdoc />
        public PackagingFormat PackagingFormat => PackagingFormat.ZARF;

        /// <inheritdoc />
        public string Qualifier
        {
            get
            {
                return this.zarf.NdiMetadataJson.About.Release.Qualifier;
            }
        }

        /// <inheritdoc />
        public int ServerVersion => 0;

        /// <inheritdoc />
        public string UninstallCommandLineArgs => string.Empty;

        /// <inheritdoc />
        public IEnumerable<Cyletec.NDI.Common.Models.IRelease> GetAddOnTos()
        {
            return AddOnTos;
        }

        /// <inheritdoc />
        public IEnumerable<Cyletec.NDI.Common.Models.IRelease> GetCompatibleReleases()
        {
            return CompatibleReleases;
        }

        /// <inheritdoc />
        public IEnumerable<Cyletec.NDI.Common.Models.IRelease> GetDependencies()
        {
            return Dependencies;
        }

        /// <inheritdoc />
        public IEnumerable<IMasterable> GetMasterable()
        {
            return Enumerable.Empty<IMasterable>();
        }

        /// <inheritdoc />
        public string GetName(string locale)
        {
            // The first key the locale starts with wins, so "en" matches "en-US"; with no match
            // the result is null, and a null locale throws.
            return zarf.NdiMetadataJson.About.Release.Name.FirstOrDefault(kvp => locale.StartsWith(kvp.Key))
                .Value;
        }

        /// <inheritdoc />
        public string GetDescription(string locale)
        {
            return zarf.NdiMetadataJson.About.Release.Description.FirstOrDefault(
                    kvp => locale.StartsWith(kvp.Key))
                .Value;
        }

        /// <inheritdoc />
        public string GetEULA(string locale)
        {
            if (zarf.NdiMetadataJson.About.Release.EULA != null)
            {
                // Without a EULA map, null is returned rather than an empty string.
                return zarf.NdiMetadataJson.About.Release.EULA.FirstOrDefault(kvp => locale.StartsWith(kvp.Key))
                    .Value;
            }

            return null;
        }

        /// <inheritdoc />
        public IEnumerable<IExitCode> GetExitCodes()
        {
            return Enumerable.Empty<IExitCode>();
        }

        /// <inheritdoc />
        public Cyletec.NDI.Common.Models.IFamily GetFamily()
        {
            return this.Family;
        }

        /// <inheritdoc />
        public IEnumerable<IFile> GetFiles()
        {
            return Files;
        }

        /// <inheritdoc />
        public IEnumerable<string> Locales =>
            zarf.NdiMetadataJson.About.Release.ContentsLocale != null
                ? zarf.NdiMetadataJson.About.Release.ContentsLocale.OfType<string>()
                : Enumerable.Empty<string>();

        // HACK: We can never know this data before allowing the publisher to merge and filter manifests.
        //       So we'll simply provide the data the way Mugen did back in the day.
        /// <inheritdoc />
        public IEnumerable<string> GetLocales()
        {
            if (zarf.NdiMetadataJson.About.Release.ContentsLocale != null)
            {
                return
                    from locale in zarf.NdiMetadataJson.About.Release.ContentsLocale.OfType<string>()
                    select
                    Manifest.ISOToLiferayLocales.ContainsKey(locale)
                        ? Manifest.ISOToLiferayLocales[locale].Replace('_', '-')
                        : locale;
            }

            return Enumerable.Empty<string>();
        }

        /// <inheritdoc />
        public IEnumerable<Cyletec.NDI.Common.Models.IPlatform> GetPlatforms()
        {
            return Platforms;
        }

        /// <inheritdoc />
        public IEnumerable<IRegion> GetRegions()
        {
            return Regions;
        }

        /// <inheritdoc />
        public IEnumerable<Cyletec.NDI.Common.Models.IRelease> GetRuntimeDependencies()
        {
            return RuntimeDependencies;
        }

        /// <inheritdoc />
        public string GetVersion()
        {
            // The version is a raw string; callers parse or compare it themselves.
            return zarf.NdiMetadataJson.About.Release.Version;
        }

        /// <inheritdoc />
        public string GetMasterableNote(string locale)
        {
            return string.Empty;
        }

        /// <inheritdoc />
        public List<Cyletec.NDI.Common.Models.IRelease> AddOnTos = new List<Cyletec.NDI.Common.Models.IRelease>();

        /// <inheritdoc />
        public List<Cyletec.NDI.Common.Models.IRelease> CompatibleReleases = new List<Cyletec.NDI.Common.Models.IRelease>();

        /// <inheritdoc />
        public List<Cyletec.NDI.Common.Models.IRelease> Dependencies = new List<Cyletec.NDI.Common.Models.IRelease>();

        /// <inheritdoc />
        public List<IFile> Files = new List<IFile>();

        /// <inheritdoc />
        public List<Cyletec.NDI.Common.Models.IPlatform> Platforms = new List<Cyletec.NDI.Common.Models.IPlatform>();

        /// <inheritdoc />
        public List<IRegion> Regions = new List<IRegion>();

        /// <inheritdoc />
        public List<Cyletec.NDI.Common.Models.IRelease> RuntimeDependencies = new List<Cyletec.NDI.Common.Models.IRelease>();

        /// <summary>
        /// Gets the Zarf from which this release was deserialized.
        /// </summary>
        /// <value>A deserialized Zarf object.</value>
        public Cyletec.Zarf.v1.Zarf zarf;

        /// <summary>
        /// Initializes a new instance of the ZarfRelease class based on a given Zarf object.
        /// </summary>
        /// <param name="zarf">A Zarf object.</param>
        public ZarfRelease(Cyletec.Zarf.v1.Zarf zarf)
        {
            // Family, Guid and the lists are filled in by the generator after construction.
            this.zarf = zarf;
        }
    }
}
