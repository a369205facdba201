/*
 * Builds a localized manifest from a set of releases and bundles, returned either as an object or
 * serialized to text. All four public entry points go through PublishImplementation. It checks the
 * locale with the injected locale service, indexes releases and their families by Guid, and
 * gathers distinct platforms, options and regions before calling GenerateManifest.
 * GenerateManifest sorts releases and families by localized name and hands each element to a
 * static builder. The performFiltering flag decides whether deprecated or out-of-set references
 * are dropped. The locale service is the only instance state, and only ValidateLocale uses it.
 */
using Cyletec.NDI.Common.Manifest.Model;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Common.Resources;
using Cyletec.NDI.Common.Services;
using Cyletec.NDI.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.NDI.Common.Manifests
{
    /// <summary>
    /// Builds a localized catalogue manifest from releases and bundles and returns it either as an
    /// object or as serialized XML text.
    /// </summary>
    public class SimpleXmlManifestPublisher : ISimpleManifestPublisher
    {
        /// <summary>
        /// ContentType returns this constant, so callers label the text from Publish and
        /// PublishWithoutFiltering with it.
        /// </summary>
        public const string MimeType = "application/xml";
        private readonly ILocaleService _localeService;

        public SimpleXmlManifestPublisher(ILocaleService localeService)
        {
            Argument.ValidateNotNull(() => localeService);

            // The instance holds no other state, so one publisher can build manifests for any
            // number of locales in turn.
            _localeService = localeService;
        }

        /// <summary>
        /// Publish and PublishToObject filter out deprecated releases and releases outside the set.
        /// The WithoutFiltering variants keep every reference.
        /// </summary>
        public string Publish(List<IRelease> releases, IList<IBundle> bundles, string locale)
        {
            // Relies on the default performFiltering of true, then serializes the finished
            // manifest object.
            return PublishImplementation(releases, bundles, locale).Serialize();
        }

        public string PublishWithoutFiltering(List<IRelease> releases, IList<IBundle> bundles, string locale)
        {
            // With false, families, compatibility, dependency and add-on references keep
            // deprecated and out-of-set releases. A family still needs at least one release to be
            // listed.
            return PublishImplementation(releases, bundles, locale, false).Serialize();
        }

        public Manifest.Model.Manifest PublishToObject(List<IRelease> releases, IList<IBundle> bundles, string locale)
        {
            // Same build as Publish, but the manifest object is returned unserialized so the
            // caller can inspect or change it.
            return PublishImplementation(releases, bundles, locale);
        }

        public Manifest.Model.Manifest PublishToObjectWithoutFiltering(List<IRelease> releases, IList<IBundle> bundles, string locale)
        {
            // Unfiltered build returned as an object, matching PublishWithoutFiltering apart from
            // serialization.
            return PublishImplementation(releases, bundles, locale, false);
        }

        private Manifest.Model.Manifest PublishImplementation(List<IRelease> releases, IList<IBundle> bundles, string locale, bool performFiltering = true)
        {
            // The locale is checked before any lookup, so an empty or unknown locale throws before
            // any release, family or other data is read.
            ValidateLocale(locale);

            // ToDictionary throws on a duplicate release Guid, so every release in the list must
            // have a distinct Guid.
            Dictionary<Guid, IRelease> releaseDict = releases
                .ToDictionary(x => x.Guid, x => x);
            // Distinct relies on the family objects' own equality. If two distinct objects share a
            // Guid, ToDictionary throws here.
            Dictionary<Guid, IFamily> familyDict = releaseDict.Values
                .Select(r => r.GetFamily())
                .Distinct()
                .ToDictionary(f => f.Guid, f => f);
            // Platforms, options and regions come only from releases in the input set. Families
            // and releases reached through references are not scanned, so their platforms, options
            // and regions are not added.
            List<IPlatform> platforms = releaseDict.Values
                .SelectMany(r => r.GetPlatforms())
                .Distinct()
                .ToList();
            // Options come from the families, not from the releases. A family whose releases are
            // all deprecated still adds its options here, even though filtering later leaves that
            // family out of Family.
            List<IOption> options = familyDict.Values
                .SelectMany(f => f.GetOptions())
                .Distinct()
                .ToList();
            // Regions are gathered separately from platforms, but they too are de-duplicated by
            // the region objects' own equality.
            List<IRegion> regions = releaseDict.Values
                .SelectMany(r => r.GetRegions())
                .Distinct()
                .ToList();

            // The performFiltering value chosen by the public entry point is passed straight
            // through.
            return GenerateManifest(locale, releaseDict, familyDict, platforms, options, regions, bundles, performFiltering);
        }

        /// <summary>
        /// With performFiltering true, every reference emitted, other than platform and region
        /// references, points to a release, family or option in this manifest. The caller must
        /// supply dictionaries keyed by Guid.
        /// </summary>
        public Manifest.Model.Manifest GenerateManifest(string locale, IDictionary<Guid, IRelease> releases, IDictionary<Guid, IFamily> families, IEnumerable<IPlatform> platforms, IEnumerable<IOption> categoryOptions, IEnumerable<IRegion> regions, IEnumerable<IBundle> bundles, bool performFiltering)
        {
            // Releases are always emitted in full; only families, dependency, compatibility and
            // add-on references are filtered, so a deprecated release still appears under Release
            // even when filtering is on.
            IDictionary<Guid, IFamily> bundleFamilies = !performFiltering ? families : families
                .Where(kv => kv.Value.GetReleases().Any(r => !r.IsDeprecated && releases.ContainsKey(r.Guid)))
                .ToDictionary(kv => kv.Key, kv => kv.Value);
            // With filtering on, the Family condition reduces to keeping a family only if it has a
            // release that is both non-deprecated and in the dictionary. With filtering off, any
            // release at all is enough. Example: a family with release A (deprecated, in the set)
            // and B (current, not in the set) is dropped with filtering but kept without it.
            // Category holds one entry per distinct category of the gathered options. Every bundle
            // is emitted, and only its references are trimmed.
            return new Manifest.Model.Manifest
            {
                Release = releases.Values
                    .OrderBy(r => r.GetName(locale))
                    .Select(r => GenerateManifestRelease(r, locale, releases, platforms, performFiltering))
                    .ToList(),
                Family = families.Values
                    .OrderBy(f => f.GetName(locale))
                    .Where(f => f.GetReleases().Any(r => (performFiltering && !r.IsDeprecated || !performFiltering) && (!performFiltering || (performFiltering && releases.ContainsKey(r.Guid)))))
                    .Select(f => GenerateManifestFamily(f, locale, releases, performFiltering))
                    .ToList(),
                Platform = platforms
                    .Select(p => GenerateManifestPlatform(p, locale))
                    .ToList(),
                Category = categoryOptions
                    .Select(option => option.GetCategory())
                    .Distinct()
                    .Select(c => GenerateManifestCategory(c, locale, categoryOptions))
                    .ToList(),
                Region = regions
                    .Select(r => GenerateManifestRegion(r, locale))
                    .ToList(),
                Bundle = bundles
                    .Select(b => GenerateManifestBundle(releases, bundleFamilies, b, locale))
                    .ToList()
            };
        }

        /// <summary>
        /// Runs before any data is read, so a bad locale fails fast with a plain Exception whose
        /// text comes from the Messages resources.
        /// </summary>
        private void ValidateLocale(string locale)
        {
            // Null and empty strings both give LocaleMissing; only a non-empty value reaches the
            // service.
            if (string.IsNullOrEmpty(locale))
            {
                throw new Exception(Messages.LocaleMissing);
            }
            if (!_localeService.LocaleExists(locale))
            {
                // The unknown locale is formatted into the message so the caller can see which
                // value was rejected.
                throw new Exception(string.Format(Messages.LocaleNotFound, locale));
            }
        }

        public string ContentType
        {
            get { return MimeType; }
        }

        /// <summary>
        /// Every compatibility, installer dependency, runtime dependency and add-on filter reduces
        /// to: keep when not filtering, or when the target is non-deprecated and in the releases
        /// dictionary. RegionRef, Piece and ExitCode are never filtered. An empty or null install
        /// directory falls back to the family's. Empty command-line args become null. CancelAllowed
        /// is the bool's text, "True" or "False".
        /// </summary>
        private static Manifest.Model.Release GenerateManifestRelease(IRelease release, string locale, IDictionary<Guid, IRelease> releases, IEnumerable<IPlatform> platforms, bool performFiltering)
        {
            return new Manifest.Model.Release
            {
                Id = release.Guid,
                PackagingFormat = (int)release.PackagingFormat,
                Name = release.GetName(locale),
                EULA = release.GetEULA(locale),
                Description = release.GetDescription(locale),
                Version = release.GetVersion(),
                DeepestPathLength = release.DeepestPathLength,
                InstallDir = string.IsNullOrEmpty(release.InstallDirectory) ? release.GetFamily().InstallDirectory : release.InstallDirectory,
                InstallCommand = string.IsNullOrEmpty(release.InstallCommandLineArgs) ? null : release.InstallCommandLineArgs,
                UnInstallCommand = string.IsNullOrEmpty(release.UninstallCommandLineArgs) ? null : release.UninstallCommandLineArgs,
                CancelAllowed = release.IsCancelable.ToString(),
                Order = release.Order,
                Attributes = (int)release.Attributes,
                Qualifier = release.Qualifier,
                PlatformRef = (release.GetPlatforms().Any() ? release.GetPlatforms() : platforms)
                    .Select(p => new Manifest.Model.Ref { Id = p.Guid })
                    .ToList(),
                Compatibility = release.GetCompatibleReleases()
                    .Where(c => (!performFiltering || (performFiltering && !c.IsDeprecated)) && (!performFiltering || (performFiltering && releases.ContainsKey(c.Guid))))
                    .Select(c => new Manifest.Model.Ref { Id = c.Guid })
                    .ToList(),
                InstallerDependency = release.GetDependencies()
                    .Where(d => (!performFiltering || (performFiltering && !d.IsDeprecated)) && (!performFiltering || (performFiltering && releases.ContainsKey(d.Guid))))
                    .GroupBy(d => d.GetFamily())
                    .Select(g => new Manifest.Model.Dependency
                    {
                        ReleaseRef = g
                            .Select(d => new Manifest.Model.Ref { Id = d.Guid })
                            .ToList()
                    })
                    .ToList(),
                RuntimeDependency = release.GetRuntimeDependencies()
                    .Where(d => (!performFiltering || (performFiltering && !d.IsDeprecated)) && (!performFiltering || (performFiltering && releases.ContainsKey(d.Guid))))
                    .GroupBy(d => d.GetFamily())
                    .Select(g => new Manifest.Model.Dependency
                    {
                        ReleaseRef = g
                            .Select(d => new Manifest.Model.Ref { Id = d.Guid })
                            .ToList()
                    })
                    .ToList(),
                AddOnToRef = release.GetAddOnTos()
                    .Where(d => (!performFiltering || (performFiltering && !d.IsDeprecated)) && (!performFiltering || (performFiltering && releases.ContainsKey(d.Guid))))
                    .Select(d => new Manifest.Model.Ref { Id = d.Guid })
                    .ToList(),
                Piece = release.GetFiles()
                    .Select(f => new Manifest.Model.Piece { Name = f.FileName, Hash = f.SHA1, Size = f.Length, DownloadUrl = f.Url })
                    .ToList(),
                ExitCode = release.GetExitCodes()
                    .Select(ec => new Manifest.Model.ExitCode { Value = ec.Code, Success = ec.IsSuccess })
                    .ToList(),
                RegionRef = release.GetRegions()
                    .Select(reg => new Manifest.Model.Ref { Id = reg.Guid })
                    .ToList(),
                Locale = release.GetLocales().ToList(),
                ServerVersion = release.ServerVersion,
                Masterable = release.GetMasterable()
                    .Select(m => new Manifest.Model.Masterable { Start = m.Start, End = m.End ?? DateTime.MaxValue, SerializeEnd = m.End != null, RomType = (int)m.RomType })
                    .ToList(),
                MasterableNote = release.GetMasterableNote(locale)
            };
        }

        /// <summary>
        /// ReleaseRef uses the same filter as the family selection in GenerateManifest, so a listed
        /// family always has at least one reference. OptionRef lists every option of the family
        /// without filtering.
        /// </summary>
        private static Manifest.Model.Family GenerateManifestFamily(IFamily family, string locale, IDictionary<Guid, IRelease> releases, bool performFiltering)
        {
            return new Manifest.Model.Family
            {
                Id = family.Guid,
                Name = family.GetName(locale),
                Description = family.GetDescription(locale),
                Order = family.Order,
                Attributes = (int)family.Attributes,
                ReleaseRef = family.GetReleases()
                    .Where(r => (performFiltering && !r.IsDeprecated || !performFiltering) && (!performFiltering || (performFiltering && releases.ContainsKey(r.Guid))))
                    .Select(r => new Manifest.Model.Ref { Id = r.Guid })
                    .ToList(),
                OptionRef = family.GetOptions()
                    .Select(o => new Manifest.Model.Ref { Id = o.Guid })
                    .ToList()
            };
        }

        private static Manifest.Model.Platform GenerateManifestPlatform(IPlatform platform, string locale)
        {
            // Empty icon strings become null in the same way as in options, so both empty and
            // missing icons give the same output.
            return new Manifest.Model.Platform
            {
                Id = platform.Guid,
                Name = platform.GetName(locale),
                Icon = string.IsNullOrEmpty(platform.Icon) ? null : platform.Icon,
                IconMimeType = string.IsNullOrEmpty(platform.IconMimeType) ? null : platform.IconMimeType
            };
        }

        /// <summary>
        /// Intersect limits a category's options to those gathered from the manifest's families. It
        /// keeps the category's own order and drops duplicates by the options' equality. For
        /// example, if a category owns options X, Y and Z and only X and Z were gathered, the
        /// output lists X then Z.
        /// </summary>
        private static Manifest.Model.Category GenerateManifestCategory(ICategory category, string locale, IEnumerable<IOption> categoryOptions)
        {
            return new Manifest.Model.Category
            {
                Id = category.Guid,
                Name = category.GetName(locale),
                Description = string.IsNullOrEmpty(category.GetDescription(locale)) ? null : category.GetDescription(locale),
                Option = category.GetOptions()
                    .Intersect(categoryOptions)
                    .Select(o => new Manifest.Model.Option
                    {
                        Id = o.Guid,
                        Name = o.GetName(locale),
                        Description = string.IsNullOrEmpty(o.GetDescription(locale)) ? null : o.GetDescription(locale),
                        Icon = string.IsNullOrEmpty(o.Icon) ? null : o.Icon,
                        IconMimeType = string.IsNullOrEmpty(o.IconMimeType) ? null : o.IconMimeType,
                        Order = o.Order
                    })
                    .ToList()
            };
        }

        /// <summary>
        /// Only the Guid and localized name are emitted; regions carry no icon or order.
        /// </summary>
        private static Manifest.Model.Region GenerateManifestRegion(IRegion region, string locale)
        {
            return new Manifest.Model.Region
            {
                Id = region.Guid,
                Name = region.GetName(locale)
            };
        }

        /// <summary>
        /// With filtering on, GenerateManifest passes the filtered bundleFamilies here, so
        /// FamilyRef drops families missing from Family. ReleaseRef is checked against the full
        /// release dictionary, so a deprecated release in the set stays referenced.
        /// </summary>
        private static Manifest.Model.Bundle GenerateManifestBundle(IDictionary<Guid, IRelease> releases, IDictionary<Guid, IFamily> families, IBundle bundle, string locale)
        {
            return new Manifest.Model.Bundle
            {
                Id = bundle.Guid,
                Name = bundle.GetName(locale),
                Description = bundle.GetDescription(locale),
                ExpirationDate = bundle.ExpirationDate,
                Icon = bundle.Icon,
                FamilyRef = bundle.GetFamilies()
                    .Where(f => families.ContainsKey(f.Guid))
                    .Select(f => new Manifest.Model.Ref { Id = f.Guid })
                    .ToList(),
                ReleaseRef = bundle.GetReleases()
                    .Where(r => releases.ContainsKey(r.Guid))
                    .Select(r => new Manifest.Model.Ref { Id = r.Guid })
                    .ToList(),
                Order = bundle.Order
            };
        }
    }
}
