/*
 * Helpers over releases: reading and stripping a parenthesised region suffix from version strings,
 * checking that a release's files sit in a cache folder, parsing major and SemVer pre-release
 * parts, compatibility tests, masterable-window checks and dependency lookups. The region helpers
 * all scan RegionMappings with the same case-insensitive suffix test. The compatibility overloads
 * funnel into the Guid-based IsCompatibleWith, and ApplicationState.IsUnsafe switches set checks
 * between any and all. GetPreferredRelease ranks candidates through the masterable helpers, which
 * test each release's Masterable windows against the current clock and fall back to SDK add-ons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Constants;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.UI;
using Cyletec.NDI.Utilities.SemVer;

namespace Cyletec.Mugen.Extensions
{
    public static class ReleaseExtensions
    {
        /// <summary>
        /// Keys are lower-case region spellings. Each is wrapped as "(key)" and matched against the
        /// end of a version with OrdinalIgnoreCase, so "1.0 (JP)" maps to Japan. The parentheses
        /// keep keys from matching inside longer ones: "(us)" does not end "(usa)", and "(america)"
        /// does not end "(north america)".
        /// </summary>
        private static readonly Dictionary<string, RegionType> RegionMappings = new Dictionary<string, RegionType>
        {
            { "japan", RegionType.Japan },
            { "japanese", RegionType.Japan },
            { "jpn", RegionType.Japan },
            { "jp", RegionType.Japan },

            { "northamerica", RegionType.NorthAmerica },
            { "north america", RegionType.NorthAmerica },
            { "america", RegionType.NorthAmerica },
            { "noa", RegionType.NorthAmerica },
            { "usa", RegionType.NorthAmerica },
            { "us", RegionType.NorthAmerica },

            { "europe", RegionType.Europe },
            { "noe", RegionType.Europe },
            { "eur", RegionType.Europe },

            { "all regions", RegionType.AllRegions },
            { "allregions", RegionType.AllRegions }
        };

        /// <summary>
        /// Returns a null or empty version as given. For a match it also cuts the one character
        /// before the suffix: "1.2.3 (jp)" has length 10 and "(jp)" has length 4, so Substring(0,
        /// 5) gives "1.2.3".
        /// </summary>
        public static string GetVersionWithoutRegion(this IRelease release)
        {
            if (string.IsNullOrEmpty(release.Version))
            {
                return release.Version;
            }

            foreach (var rpair in RegionMappings)
            {
                var test = string.Format("({0})", rpair.Key);
                if (release.Version.EndsWith(test, StringComparison.OrdinalIgnoreCase))
                {
                    return release.Version.Substring(0, release.Version.Length - test.Length - 1);
                }
            }

            return release.Version;
        }

        public static RegionType GetRegionFromVersion(this IRelease release)
        {
            return GetRegionFromVersion(release.Version);
        }

        /// <summary>
        /// Null or empty input, or a version with no known suffix, counts as AllRegions, so an
        /// explicit "(all regions)" and no suffix give the same result.
        /// </summary>
        public static RegionType GetRegionFromVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return RegionType.AllRegions;
            }

            foreach (var rpair in RegionMappings)
            {
                var test = string.Format("({0})", rpair.Key);
                if (version.EndsWith(test, StringComparison.OrdinalIgnoreCase))
                {
                    return rpair.Value;
                }
            }

            return RegionType.AllRegions;
        }

        /// <summary>
        /// Unlike GetVersionWithoutRegion, null becomes string.Empty, and only whitespace before
        /// the suffix is removed: "2.0 (eur)" gives "2.0".
        /// </summary>
        public static string StripRegionFromVersion(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                return string.Empty;
            }

            foreach (var rpair in RegionMappings)
            {
                var test = string.Format("({0})", rpair.Key);
                if (version.EndsWith(test, StringComparison.OrdinalIgnoreCase))
                {
                    // The trailing suffix text is removed, then trailing spaces are trimmed.
                    return version.Substring(0, version.Length - test.Length).TrimEnd();
                }
            }

            return version;
        }

        /// <summary>
        /// True only when the folder exists and every piece is present with exactly its declared
        /// byte Length. A release with no pieces passes once the folder exists. The first missing
        /// or mis-sized file, or a security, access or path-length exception, returns false at
        /// once. Other exception types are not caught here.
        /// </summary>
        public static bool IsPackageInCache(this IRelease release, string cachePath)
        {
            if (string.IsNullOrEmpty(cachePath) || !Directory.Exists(cachePath))
            {
                return false;
            }

            foreach (var fileDefinition in release.Pieces)
            {
                var filename = Path.Combine(cachePath, fileDefinition.FileName);

                // Make sure the file exists and is the correct size. 
                try
                {
                    if (!File.Exists(filename))
                    {
                        return false;
                    }

                    var fileInfo = new FileInfo(filename);  
                    
                    if (fileInfo.Length != fileDefinition.Length)
                    {
                        return false;
                    }
                }
                catch (System.Security.SecurityException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
                catch (PathTooLongException)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Takes the text before the first dot, or the whole version if there is none, and parses
        /// it as an int. "10.2.3" gives 10 and "7" gives 7, while null, empty, "v1.0" or "1-beta"
        /// give -1. IsMajorVersion compares against this value, so asking for -1 matches unparsable
        /// versions.
        /// </summary>
        public static int GetMajorVersion(this IRelease release)
        {
            if (string.IsNullOrEmpty(release.Version))
            {
                return -1;
            }

            var firstDot = release.Version.IndexOf('.');
            string majorVersion;
            if (firstDot >= 0)
            {
                majorVersion = release.Version.Substring(0, firstDot);
            }
            else
            {
                majorVersion = release.Version;
            }

            int majorVersionInt;
            if (int.TryParse(majorVersion, out majorVersionInt))
            {
                return majorVersionInt;
            }

            return -1;
        }

        public static bool IsMajorVersion(this IRelease release, int majorVersion)
        {
            return release.GetMajorVersion() == majorVersion;
        }

        /// <summary>
        /// Locales add the first two characters of each IETF tag, so "1.0" with ja-JP and en-US
        /// becomes "1.0 (ja, en)". An unstable release instead yields the version, " - " and the
        /// localized Unstable label, without the locale list.
        /// </summary>
        public static string GetVersionWithStabilityAndLocale(this IRelease release)
        {
            var versionString = string.Empty;
            var version = release.Version;
            if (release.Locales.Any())
            {
                versionString = string.Format("{0} ({1})", version, string.Join(", ", release.Locales.Select(l => l.IetfLanguageTag.Substring(0, 2))));
            }
            else
            {
                versionString = version;
            }

            return release.Attributes.HasFlag(ReleaseAttributes.Unstable) ? string.Format("{0} - {1}", release.Version, Localization.Labels_Unstable) : versionString;
        }

        private static bool IsCompatibleWithAll(this IRelease release, IEnumerable<IRelease> compatibilities)
        {
            return compatibilities.All(c => release.IsCompatibleWith(c));
        }

        private static bool IsCompatibleWithAll(this IRelease release, IEnumerable<Guid> compatibilities)
        {
            return compatibilities.All(c => release.IsCompatibleWith(c));
        }

        public static bool IsCompatibleWithAny(this IRelease release, IEnumerable<IRelease> compatibilities)
        {
            return compatibilities.Any(c => release.IsCompatibleWith(c));
        }

        private static bool IsCompatibleWithAny(this IRelease release, IEnumerable<Guid> compatibilities)
        {
            return compatibilities.Any(c => release.IsCompatibleWith(c));
        }

        /// <summary>
        /// Under ApplicationState.IsUnsafe one match in the set is enough; otherwise the release
        /// must match every entry. An empty set gives true under the all rule and false under the
        /// any rule.
        /// </summary>
        public static bool IsCompatibleWith(this IRelease release, IEnumerable<IRelease> compatibilities)
        {
            return ApplicationState.IsUnsafe ? release.IsCompatibleWithAny(compatibilities) : release.IsCompatibleWithAll(compatibilities);
        }

        public static bool IsCompatibleWith(this IRelease release, IEnumerable<Guid> compatibilities)
        {
            return ApplicationState.IsUnsafe ? release.IsCompatibleWithAny(compatibilities) : release.IsCompatibleWithAll(compatibilities);
        }

        public static bool IsCompatibleWith(this IRelease release, IRelease compatibility)
        {
            return release.IsCompatibleWith(compatibility.Id);
        }

        /// <summary>
        /// A release is always compatible with its own Id, as well as with any Id listed in its
        /// CompatibleReleases.
        /// </summary>
        public static bool IsCompatibleWith(this IRelease release, Guid compatibilityId)
        {
            return (release.CompatibleReleases.Any(r => r.Id == compatibilityId) || compatibilityId == release.Id);
        }

        public static bool IsStable(this IRelease release)
        {
            return !release.Attributes.HasFlag(ReleaseAttributes.Unstable);
        }

        /// <summary>
        /// Returns null when no release is currently masterable. The candidates are the masterable
        /// releases themselves when the first one is an SDK; otherwise they are the first release
        /// each one adds onto. Families counted in the ranking come from the first release's
        /// context and must be masterable, with no SDK release and no add-on-to-core release. Ties
        /// fall through to whether the candidate, or its first add-on in the input, will become
        /// masterable (true first), and then to the lowest Order.
        /// </summary>
        public static IRelease GetPreferredRelease(this IEnumerable<IRelease> releases)
        {
            var masterReleases = releases.Where(r => r.IsCurrentlyMasterable()).ToList();
            if (!masterReleases.Any())
            {
                return null;
            }

            // Each non-SDK release must have at least one release it adds onto, or First throws.
            IEnumerable<IRelease> sdkConsideration = masterReleases.First().IsSDK ? masterReleases : masterReleases.Select(p => (IRelease)p.GetAddOnTos().First());
            var masterableFamilies = ((Release)masterReleases.First()).Context.Families.Where(f => f.IsMasterable() && !f.Releases.Any(r => r.IsSDK || r.IsAddOnToCoreRelease()));

            // We prefer the SDK that has the most masterable manifests, where the masterable manifests are either;
            // (a) the set of manifests that it targets.
            // (b) the set of manifests that would support any masterable add-on it targets.
            // (c) the set of manifests that target the SDK.
            var preferred = sdkConsideration
                .OrderByDescending(sdk => masterableFamilies.Count(f => f.Releases.Any(r => r.IsCompatibleWith(sdk) && r.IsCurrentlyMasterable())))
                .ThenByDescending(sdk => sdk.IsSDK
                    ? sdk.WillBeMasterable()
                    : sdk.AddOns.First(ao => releases.Contains(ao)).WillBeMasterable())
                .ThenByDescending(sdk => masterableFamilies.Count(f => f.Releases.Any(r => r.IsCompatibleWith(sdk) && r.WillBeMasterable())))
                .ThenByDescending(sdk => masterableFamilies.Count(f => f.Releases.Any(r => r.IsCompatibleWith(sdk))))
                .ThenBy(r => r.Order)
                .First();

            // If we were given an add-on, we must return one of it's add-ons.
            if (releases.First().Family.IsAddOn())
            {
                // When the input's first release belongs to an add-on family, the chosen SDK is
                // swapped for its first add-on that appears in the input. First throws if none
                // does.
                preferred = preferred.AddOns.First(ao => releases.Contains(ao));
            }

            return preferred;
        }

        /// <summary>
        /// Returns the pre-release value shared by all releases, or null if they differ, through
        /// GetBuildCommon.
        /// </summary>
        public static string GetBuildPreRelease(this IEnumerable<IRelease> releases)
        {
            return releases.GetBuildCommon(v => v.GetPreReleaseVersion());
        }

        /// <summary>
        /// Returns null when the input is empty, when any release uses the Classic format, when any
        /// version fails SemVer parsing, or when any release's criterion value differs from the
        /// first one's. The selection is lazy, so versions are parsed again on each of Any, First
        /// and All.
        /// </summary>
        private static string GetBuildCommon(this IEnumerable<IRelease> releases, Func<Cyletec.NDI.Utilities.SemVer.Version, string> commonCriteria)
        {
            if (!releases.Any() || releases.Any(r => r.PackagingFormat == PackagingFormat.Classic))
            {
                return null;
            }

            // Must all be valid SemVer.
            var sdkReleaseVersions = releases.Select(sdk => {
                Cyletec.NDI.Utilities.SemVer.Version.TryParse(sdk.Version, out Cyletec.NDI.Utilities.SemVer.Version semVer);
                return semVer;
            });
            if (sdkReleaseVersions.Any(v => v == null))
            {
                return null;
            }

            var common = commonCriteria(sdkReleaseVersions.First());
            if (!sdkReleaseVersions.All(v => commonCriteria(v) == common))
            {
                return null;
            }

            return common;
        }

        /// <summary>
        /// Classic releases and versions that don't parse as SemVer both give null, the latter
        /// through the null-conditional call.
        /// </summary>
        public static string GetBuildPreRelease(this IRelease release)
        {
            if (release.PackagingFormat == PackagingFormat.Classic)
            {
                return null;
            }

            Cyletec.NDI.Utilities.SemVer.Version.TryParse(release.Version, out Cyletec.NDI.Utilities.SemVer.Version semVer);

            return semVer?.GetPreReleaseVersion();
        }

        /// <summary>
        /// A window is current when Start is at or before now and End is after now. An open End is
        /// treated as now plus one millisecond, so the window stays current for good once it has
        /// started: Start yesterday with End null gives true. Non-masterable families, and
        /// masterable ones with no windows, fall back to whether any add-on is currently
        /// masterable.
        /// </summary>
        public static bool IsCurrentlyMasterable(this IRelease release)
        {
            if (!release.Family.IsMasterable())
            {
                return release.HasCurrentlyMasterableAddons();
            }

            return release.Masterable.Any() ? release.Masterable.Any(m => m.Start <= DateTime.Now && (m.End ?? DateTime.Now + TimeSpan.FromMilliseconds(1)) > DateTime.Now) : release.HasCurrentlyMasterableAddons();
        }

        /// <summary>
        /// True when any window starts in the future; a window that is already open doesn't count.
        /// The fallbacks check add-ons that are currently masterable, not ones that will be.
        /// </summary>
        public static bool WillBeMasterable(this IRelease release)
        {
            if (!release.Family.IsMasterable())
            {
                return release.HasCurrentlyMasterableAddons();
            }

            return release.Masterable.Any()
                ? release.Masterable.Any(m => m.Start > DateTime.Now)
                : release.HasCurrentlyMasterableAddons();
        }

        public static bool HasCurrentlyMasterableAddons(this IRelease release)
        {
            return release.GetCurrentlyMasterableAddons().Any();
        }

        public static IEnumerable<IRelease> GetCurrentlyMasterableAddons(this IRelease release)
        {
            var masterableAddons = release.GetMasterableAddons();
            return masterableAddons.Where(r => r.Masterable.Any(m => m.Start <= DateTime.Now && (m.End ?? DateTime.Now + TimeSpan.FromMilliseconds(1)) > DateTime.Now));
        }

        /// <summary>
        /// Only SDK releases yield add-ons here. Each add-on must belong to a masterable family and
        /// carry at least one window, whatever its dates.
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
        /// True when the family is an add-on and at least one release it adds onto is an SDK.
        /// </summary>
        public static bool IsAddOnToCoreRelease(this IRelease release)
        {
            return (release.Family.IsAddOn() && ((IEnumerable<IRelease>)release.GetAddOnTos()).Any(r => r.IsSDK));
        }

        public static bool IsAddOn(this IRelease release)
        {
            return release.Family.IsAddOn();
        }

        /// <summary>
        /// A release with no locales matches any requested locale. Otherwise the two-letter ISO
        /// name must equal the argument exactly, case included.
        /// </summary>
        public static bool HasLocale(this IRelease release, string locale)
        {
            return !release.Locales.Any() || release.Locales.Any(l => l.TwoLetterISOLanguageName == locale);
        }

        public static bool HasInstallDependencyOn(this IRelease release, IRelease dependency)
        {
            return HasDependencyOn(release, r => r.DependencyReleases, dependency);
        }

        public static bool HasRuntimeDependencyOn(this IRelease release, IRelease dependency)
        {
            return HasDependencyOn(release, r => r.RuntimeDependencyReleases, dependency);
        }

        /// <summary>
        /// Checks the chosen list first, then recurses depth-first through AllDependencies,
        /// applying the same selector at each level, and stops at the first match. Install and
        /// runtime lookups share this walk and differ only in which list is tested.
        /// </summary>
        private static bool HasDependencyOn(this IRelease release, Func<IRelease, IEnumerable<IRelease>> dependenciesOf, IRelease dependency)
        {
            if (dependenciesOf(release).Contains(dependency))
            {
                return true;
            }

            foreach (var parent in release.AllDependencies)
            {
                if (parent.HasDependencyOn(dependenciesOf, dependency))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
