/*
 * Extension helpers over IRelease read its version string, cache state, compatibility, masterable
 * windows and dependencies. Region suffixes such as "(jp)" or "(Europe)" are matched
 * case-insensitively against the shared RegionMappings table by three parsers that differ only in
 * what they return. Compatibility checks all end in IsCompatibleWith(Guid), and the
 * masterable-window tests feed GetPreferredRelease, which ranks SDK candidates by how many
 * masterable families they serve. Dependency queries walk AllDependencies recursively, and
 * GetBuildCommon compares parsed SemVer parts across a set of releases.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen.Extensions
{
    public static class ReleaseExtensions
    {
        /// <summary>
        /// Keys are lower-case region spellings matched inside parentheses at the end of a version.
        /// No key contains a parenthesis, so at most one entry can match a given version, and
        /// enumeration order does not change the result.
        /// </summary>
        private static readonly Dictionary<string, RegionType> RegionMappings = new Dictionary<string, RegionType>
        {
            {"japan", RegionType.Japan},
            {"japanese", RegionType.Japan},
            {"jpn", RegionType.Japan},
            {"jp", RegionType.Japan},
            {"northamerica", RegionType.NorthAmerica},
            {"north america", RegionType.NorthAmerica},
            {"america", RegionType.NorthAmerica},
            {"noa", RegionType.NorthAmerica},
            {"usa", RegionType.NorthAmerica},
            {"us", RegionType.NorthAmerica},
            {"europe", RegionType.Europe},
            {"noe", RegionType.Europe},
            {"eur", RegionType.Europe},
            {"all regions", RegionType.AllRegions},
            {"allregions", RegionType.AllRegions}
        };

        /// <summary>
        /// Drops the region suffix plus the one character before it, so "1.0 (jp)" (length 8,
        /// suffix length 4) becomes Substring(0, 3) = "1.0". Null or empty versions and versions
        /// without a known suffix are returned unchanged.
        /// </summary>
        public static string GetVersionWithoutRegion(this IRelease release)
        {
            if (string.IsNullOrEmpty(release.Version))
            {
                return release.Version;
            }

            foreach (var mapping in RegionMappings)
            {
                string parenthesizedRegion = string.Format(CultureInfo.InvariantCulture, "({0})", mapping.Key);
                if (release.Version.EndsWith(parenthesizedRegion, StringComparison.OrdinalIgnoreCase))
                {
                    return release.Version.Substring(0, release.Version.Length - parenthesizedRegion.Length - 1);
                }
            }

            return release.Version;
        }

        public static RegionType GetRegionFromVersion(this IRelease release)
        {
            return GetRegionFromVersion(release.Version);
        }

        /// <summary>
        /// Returns the region mapped to the trailing "(key)", so "2.0 (USA)" gives NorthAmerica.
        /// Null, empty, or no recognized suffix gives AllRegions.
        /// </summary>
        public static RegionType GetRegionFromVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return RegionType.AllRegions;
            }

            foreach (var mapping in RegionMappings)
            {
                string parenthesizedRegion = string.Format(CultureInfo.InvariantCulture, "({0})", mapping.Key);
                if (version.EndsWith(parenthesizedRegion, StringComparison.OrdinalIgnoreCase))
                {
                    return mapping.Value;
                }
            }

            return RegionType.AllRegions;
        }

        /// <summary>
        /// Unlike GetVersionWithoutRegion, removes only the suffix and then trims trailing
        /// whitespace, so "2.0 (Europe)" and "2.0(Europe)" both give "2.0". Null or empty input
        /// returns string.Empty rather than the input.
        /// </summary>
        public static string StripRegionFromVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return string.Empty;
            }

            foreach (var mapping in RegionMappings)
            {
                string parenthesizedRegion = string.Format(CultureInfo.InvariantCulture, "({0})", mapping.Key);
                if (version.EndsWith(parenthesizedRegion, StringComparison.OrdinalIgnoreCase))
                {
                    // The trailing suffix text is removed, whatever its case.
                    return version.Substring(0, version.Length - parenthesizedRegion.Length).TrimEnd();
                }
            }

            return version;
        }

        /// <summary>
        /// True only when the cache directory exists and every piece file is present with exactly
        /// its expected byte length. A release with no pieces counts as cached.
        /// </summary>
        public static bool IsPackageInCache(this IRelease release, string cachePath)
        {
            if (string.IsNullOrEmpty(cachePath) || !FileSystemUtils.DirectoryExists(cachePath))
            {
                return false;
            }

            foreach (NDI.Common.Models.IFile file in release.Pieces)
            {
                string piecePath = Path.Combine(cachePath, file.FileName);
                if (!File.Exists(piecePath))
                {
                    return false;
                }

                // Security, access and path-length errors while reading a size report the package
                // as not cached; any other exception propagates to the caller.
                try
                {
                    var filePath = new FileInfo(piecePath);
                    if (filePath.Length != file.Length)
                    {
                        return false;
                    }
                }
                catch (Exception e) when (e is System.Security.SecurityException
                      || e is UnauthorizedAccessException
                      || e is PathTooLongException)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Parses the text before the first '.' as an int, so "12.3.4" gives 12 and "7" gives 7.
        /// Null, empty or non-numeric text such as "beta.1" gives -1.
        /// </summary>
        public static int GetMajorVersion(this IRelease release)
        {
            if (string.IsNullOrEmpty(release.Version))
            {
                return -1;
            }
            var separatorIndex = release.Version.IndexOf('.');
            string majorVersion;
            if (separatorIndex >= 0)
            {
                majorVersion = release.Version.Substring(0, separatorIndex);
            }
            else
            {
                majorVersion = release.Version;
            }

            int majorVersionInt;
            if (Int32.TryParse(majorVersion, out majorVersionInt))
            {
                return majorVersionInt;
            }

            return -1;
        }

        /// <summary>
        /// Because unparseable versions yield -1, passing -1 matches releases that have no numeric
        /// major version.
        /// </summary>
        public static bool IsMajorVersion(this IRelease release, int majorVersion)
        {
            return release.GetMajorVersion() == majorVersion;
        }

        /// <summary>
        /// Builds text such as "1.2 (en, ja)" from the first two characters of each locale's IETF
        /// tag. When the Unstable flag is set it appends " - " and the localized unstable label.
        /// The locales variable ends up holding the whole string.
        /// </summary>
        public static string GetVersionWithStabilityAndLocale(this IRelease release)
        {
            string locales = string.Empty;
            string version = release.Version;

            if (release.Locales.Any())
            {
                locales = $"{version} ({string.Join(", ", release.Locales.Select(l => l.IetfLanguageTag.Substring(0, 2)))})";
            }
            else
            {
                locales = version;
            }

            if (!release.Attributes.HasFlag(NDI.Common.Models.ReleaseAttributes.Unstable))
            {
                return locales;
            }

            return $"{locales} - {Localization.Labels_Unstable}";
        }

        /// <summary>
        /// All over an empty sequence returns true, while the Any overloads below return false for
        /// it.
        /// </summary>
        static bool IsCompatibleWithAll(this IRelease release, IEnumerable<IRelease> compatibilities)
        {
            return compatibilities.All(c => release.IsCompatibleWith(c));
        }

        static bool IsCompatibleWithAll(this IRelease release, IEnumerable<Guid> compatibilities)
        {
            return compatibilities.All(c => release.IsCompatibleWith(c));
        }

        public static bool IsCompatibleWithAny(this IRelease release, IEnumerable<IRelease> compatibilities)
        {
            return compatibilities.Any(c => release.IsCompatibleWith(c));
        }

        static bool IsCompatibleWithAny(this IRelease release, IEnumerable<Guid> compatibilities)
        {
            return compatibilities.Any(c => release.IsCompatibleWith(c));
        }

        /// <summary>
        /// isUnsafe relaxes the rule from every listed release to at least one. With [A, B] where
        /// only A is compatible, unsafe gives true and safe gives false.
        /// </summary>
        public static bool IsCompatibleWith(this IRelease release, IEnumerable<IRelease> compatibilities, bool isUnsafe)
        {
            if (isUnsafe)
            {
                return release.IsCompatibleWithAny(compatibilities);
            }

            return release.IsCompatibleWithAll(compatibilities);
        }

        public static bool IsCompatibleWith(this IRelease release, IEnumerable<Guid> compatibilities, bool isUnsafe)
        {
            if (isUnsafe)
            {
                return release.IsCompatibleWithAny(compatibilities);
            }

            return release.IsCompatibleWithAll(compatibilities);
        }

        /// <summary>
        /// Compatibility is decided by id alone, through the Guid overload.
        /// </summary>
        public static bool IsCompatibleWith(this IRelease release, IRelease compatibility)
        {
            return release.IsCompatibleWith(compatibility.Id);
        }

        /// <summary>
        /// A release is always compatible with its own id, besides the ids in CompatibleReleases.
        /// </summary>
        public static bool IsCompatibleWith(this IRelease release, Guid compatibilityId)
        {
            return release.CompatibleReleases.Any(r => r.Id == compatibilityId) || compatibilityId == release.Id;
        }

        public static bool IsStable(this IRelease release)
        {
            return !release.Attributes.HasFlag(NDI.Common.Models.ReleaseAttributes.Unstable);
        }

        /// <summary>
        /// Returns null when no release is masterable now. The masterables query is deferred, so
        /// each Any and First call re-runs the filter against DateTime.Now.
        /// </summary>
        public static IRelease GetPreferredRelease(this IEnumerable<IRelease> releases)
        {
            // Only consider master-able releases
            var masterables = releases.Where(r => r.IsCurrentlyMasterable());
            if (!masterables.Any())
            {
                return null;
            }

            // SDKs are explicitly ordered through their attributes. Since add-ons are not masterable on their
            // own, use the first master-able add-on's SDK dependency instead.
            IEnumerable<IRelease> sdks = masterables.First().IsSDK
                ? masterables
                : masterables.Select(p => (IRelease)p.GetAddOnTos().First());

            // Order releases by:
            // 1) The number of masterable families in the manifest compatible with the top-most release
            // 2) Whether this release is masterable later (a global update)
            // 3) The number of masterable families compatible with this release masterable later
            // 4) The number of compatible families
            // 5) Order (last resort)
            var masterableFamilies = ((Release)masterables.First()).Context.Families.Where(f => f.IsMasterable() && !f.Releases.Any(r => r.IsSDK || r.IsAddOnToCoreRelease()));
            // masterableFamilies holds masterable families that contain no SDK and no add-on to an
            // SDK. They are taken from the Context of the first masterable release, which is cast
            // to the concrete Release type. Ties on the three counts fall through to later keys
            // and finally to the lowest Order.
            var preferred = sdks
                .OrderByDescending(sdk => masterableFamilies.Count(f => f.Releases.Any(r => r.IsCompatibleWith(sdk) && r.IsCurrentlyMasterable())))
                .ThenByDescending(sdk => sdk.IsSDK ? sdk.WillBeMasterable() : sdk.AddOns.First(ao => releases.Contains(ao)).WillBeMasterable())
                .ThenByDescending(sdk => masterableFamilies.Count(f => f.Releases.Any(r => r.IsCompatibleWith(sdk) && r.WillBeMasterable())))
                .ThenByDescending(sdk => masterableFamilies.Count(f => f.Releases.Any(r => r.IsCompatibleWith(sdk))))
                .ThenBy(r => r.Order)
                .First();

            // Whether an add-on is returned is decided by the first input release's family, not
            // the first masterable one. The chosen SDK is then mapped back to its first add-on
            // that appears in the input.
            if (releases.First().Family.IsAddOn())
            {
                preferred = preferred.AddOns.First(ao => releases.Contains(ao));
            }

            return preferred;
        }

        /// <summary>
        /// Returns the pre-release part shared by every release, or null when GetBuildCommon
        /// rejects the set.
        /// </summary>
        public static string GetBuildPreRelease(this IEnumerable<IRelease> releases)
        {
            return releases.GetBuildCommon(v => v.GetPreReleaseVersion());
        }

        /// <summary>
        /// Returns null for an empty set, when any release has PackagingFormat.None, when any
        /// version fails to parse, or when commonCriteria differs between two versions; otherwise
        /// it returns the shared value. The versions query is deferred, so the Any, First and All
        /// calls each parse the version strings again.
        /// </summary>
        private static string GetBuildCommon(this IEnumerable<IRelease> releases, Func<NDI.Utilities.SemVer.Version, string> commonCriteria)
        {
            // All releases must have a local filename specified and not be virtual releases
            if (!releases.Any() || releases.Any(r => r.PackagingFormat == PackagingFormat.None))
            {
                return null;
            }

            // All releases must have a parseable SemVer string
            var versions = releases.Select(sdk =>
            {
                NDI.Utilities.SemVer.Version.TryParse(sdk.Version, out NDI.Utilities.SemVer.Version version);
                return version;
            });
            if (versions.Any(v => v == null))
            {
                return null;
            }

            // Compare the common criteria of all versions
            var common = commonCriteria(versions.First());
            if (!versions.All(v => commonCriteria(v) == common))
            {
                return null;
            }

            return common;
        }

        /// <summary>
        /// Single-release form of GetBuildPreRelease: it gives null for PackagingFormat.None and
        /// null when parsing leaves version null.
        /// </summary>
        public static string GetBuildPreRelease(this IRelease release)
        {
            if (release.PackagingFormat == PackagingFormat.None)
            {
                return null;
            }

            NDI.Utilities.SemVer.Version.TryParse(release.Version, out NDI.Utilities.SemVer.Version version);
            return version?.GetPreReleaseVersion();
        }

        /// <summary>
        /// A release whose family is not masterable, or that has no windows of its own, counts as
        /// masterable now if any of its masterable add-ons is. Otherwise it needs a window that has
        /// started and whose End is absent, or whose End after Utils.AddDaysIfPossible(End, 1) is
        /// still ahead of local DateTime.Now.
        /// </summary>
        public static bool IsCurrentlyMasterable(this IRelease release)
        {
            if (!release.Family.IsMasterable())
            {
                return release.HasCurrentlyMasterableAddons();
            }
            if (!release.Masterable.Any())
            {
                return release.HasCurrentlyMasterableAddons();
            }

            return release.Masterable.Any(m =>
                m.Start <= DateTime.Now && (!m.End.HasValue || Utils.AddDaysIfPossible(m.End, 1) > DateTime.Now));
        }

        /// <summary>
        /// True when a window starts after now; windows that are already open do not count. The
        /// fallback cases use the current add-on check, the same one IsCurrentlyMasterable uses.
        /// </summary>
        public static bool WillBeMasterable(this IRelease release)
        {
            if (!release.Family.IsMasterable())
            {
                return release.HasCurrentlyMasterableAddons();
            }
            if (!release.Masterable.Any())
            {
                return release.HasCurrentlyMasterableAddons();
            }

            return release.Masterable.Any(m => m.Start > DateTime.Now);
        }

        public static bool HasCurrentlyMasterableAddons(this IRelease release)
        {
            return release.GetCurrentlyMasterableAddons().Any();
        }

        /// <summary>
        /// Applies the same open-window test as IsCurrentlyMasterable to each masterable add-on,
        /// without that method's add-on fallback.
        /// </summary>
        public static IEnumerable<IRelease> GetCurrentlyMasterableAddons(this IRelease release)
        {
            return release.GetMasterableAddons().Where(r => r.Masterable.Any(m =>
                m.Start <= DateTime.Now && (!m.End.HasValue || Utils.AddDaysIfPossible(m.End, 1) > DateTime.Now)));
        }

        /// <summary>
        /// Only SDK releases have masterable add-ons here. These are the add-ons whose family is
        /// masterable and that list at least one window.
        /// </summary>
        public static IEnumerable<IRelease> GetMasterableAddons(this IRelease release)
        {
            if (!release.IsSDK)
            {
                return Enumerable.Empty<IRelease>();
            }
            return release.AddOns.Where(r => r.Family.IsMasterable() && r.Masterable.Any());
        }

        /// <summary>
        /// True for an add-on release when any release returned by GetAddOnTos is an SDK.
        /// </summary>
        public static bool IsAddOnToCoreRelease(this IRelease release)
        {
            if (!release.Family.IsAddOn())
            {
                return false;
            }

            var ao2s = (IEnumerable<IRelease>)release.GetAddOnTos();
            return ao2s.Any(r => r.IsSDK);
        }

        public static bool IsAddOn(this IRelease release)
        {
            return release.Family.IsAddOn();
        }

        /// <summary>
        /// A release with no locales matches every locale. Otherwise the two-letter ISO language
        /// name must equal locale exactly, so "en" matches "en" but not "EN".
        /// </summary>
        public static bool HasLocale(this IRelease release, string locale)
        {
            return !release.Locales.Any() || release.Locales.Any(l => l.TwoLetterISOLanguageName == locale);
        }

        /// <summary>
        /// Each release is cast to Release to read HasPendingActions.
        /// </summary>
        public static void SetReleaseStatusTo(this IEnumerable<IRelease> releases, ReleaseInstallationStatus status, bool force = false)
        {
            foreach (IRelease release in releases)
            {
                // The status argument will only be applied to releases that have pending installation actions
                // or when we want to forcibly apply the free action (ie: revert an attempted install/update that failed).
                if (force || ((Release)release).HasPendingActions)
                {
                    release.Status = status;
                }
            }
        }

        public static bool HasInstallDependencyOn(this IRelease release, Func<IRelease, bool> criteria)
        {
            return release.HasDependencyOn(r => r.DependencyReleases, criteria);
        }

        /// <summary>
        /// Compares candidates by reference with ==, through the install dependency lists at every
        /// level.
        /// </summary>
        public static bool HasInstallDependencyOn(this IRelease release, IRelease dependency)
        {
            return release.HasDependencyOn(r => r.DependencyReleases, d => dependency == d);
        }

        public static bool HasRuntimeDependencyOn(this IRelease release, IRelease dependency)
        {
            return release.HasDependencyOn(r => r.RuntimeDependencyReleases, d => dependency == d);
        }

        /// <summary>
        /// Checks the selected list of this release first, then recurses depth-first through
        /// AllDependencies and stops at the first match. The same selector and criteria apply at
        /// each level, but the walk always follows AllDependencies even when the selector picks a
        /// narrower list.
        /// </summary>
        static bool HasDependencyOn(this IRelease release, Func<IRelease, IEnumerable<IRelease>> dependenciesOf, Func<IRelease, bool> criteria)
        {
            if (dependenciesOf(release).Any(criteria))
            {
                return true;
            }

            // Recurse all dependencies to determine if any meet the specified dependency criteria
            foreach (IRelease dependency in release.AllDependencies)
            {
                if (dependency.HasDependencyOn(dependenciesOf, criteria))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps dependents compatible with the current environment and returns their families,
        /// each once under default equality.
        /// </summary>
        public static IEnumerable<IFamily> GetAvailableDependentFamilies(this IRelease release)
        {
            return release.AllDependents.Where(r => r.CurrentEnvironmentCompatible).Select(r => r.Family).Distinct();
        }

        /// <summary>
        /// Determines if any releases in this collection are in a compatibility or dependency override state.
        /// </summary>
        public static bool HasUnsafePackage(this IEnumerable<IRelease> releases)
        {
            return releases.Any(release => release.IsCompatibilityOverridden || release.IsDependencyOverriden);
        }

        /// <summary>
        /// Flattens every dependency's PackageRefs into one sequence with duplicate ids removed.
        /// </summary>
        public static IEnumerable<Guid> AsGuids(this IEnumerable<IDependency> dependencies)
        {
            return dependencies.SelectMany(d => d.PackageRefs).Distinct();
        }
    }
}
