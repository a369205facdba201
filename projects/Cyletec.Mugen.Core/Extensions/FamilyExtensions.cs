/*
 * Extension helpers that classify a family by its option categories or by flags on the concrete
 * Family type, find recorded environments holding its installed release, reject placeholder
 * version strings, and decide whether an upgrade is offered. Many methods cast IFamily to Family,
 * so they rely on that concrete type; the cast throws for any other implementation. The Unity and
 * Bezel checks walk release dependencies recursively, passing one visited dictionary down the
 * recursion so each family's answer is computed once per top-level call. IsDependentOn and
 * GetBestReleaseToInstallForUnity work on releases rather than families and follow the same
 * dependency graph.
 */
using Cyletec.NDI.Common;
using static Cyletec.NDI.Common.Constants;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Cyletec.Mugen.Extensions
{
    public static class FamilyExtensions
    {
        public static IList<IEnvironmentInfo> GetEnvironmentsWhereInstalled(this IFamily family)
        {
            var thisFamily = (Family)family;
            if (thisFamily.Context == null || thisFamily.Context.Environments == null || !thisFamily.Context.Environments.Any())
            {
                return new List<IEnvironmentInfo>();
            }
            // Returns false when the family has no installed release, so such a family gets an
            // empty list even when environments exist.
            bool releaseInstalled(IRelease r) => r != null && thisFamily.ReleaseInstalled != null && r.Id.Equals(thisFamily.ReleaseInstalled.Id);
            // Only recorded environments count, and matching is by the id of the family's
            // installed release.
            return thisFamily.Context.Environments.Where(environment => environment.InstalledReleases != null && environment.InstalledReleases.Any(r => releaseInstalled(r))).Where(e => e.IsRecorded).ToList();
        }

        /// <summary>
        /// Version lists mix real versions with action labels; this rejects those labels, as well
        /// as null or empty strings, so only a real version can be set.
        /// </summary>
        public static bool VersionCanBeSet(this IFamily family, string version)
        {
            // We want to filter out any fake versions.
            if (string.IsNullOrEmpty(version) ||
                version.Equals(Localization.InstallerDesktopView_Reinstall, StringComparison.CurrentCulture) ||
                version.Equals(Localization.InstallerDesktopView_Uninstall, StringComparison.CurrentCulture))
            {
                return false;
            }

            // The rollback label is built from the rollback release's version, e.g. the localized
            // rollback format with "2.1" filled in, and is compared with the same case-sensitive
            // current-culture rule.
            if (family.RollbackRelease != null && version.Equals(string.Format(Localization.InstallerDesktopView_Rollback, family.RollbackRelease.Version), StringComparison.CurrentCulture))
            {
                return false;
            }

            return true;
        }

        public static bool IsReleaseInstalled(this IFamily family)
        {
            // Judged only from the VersionInstalled string, not from ReleaseInstalled.
            return !string.IsNullOrEmpty(family.VersionInstalled);
        }

        public static bool IsToolSet(this IFamily family)
        {
            // A family is a toolset when any of its options belongs to the sandbox category; a
            // null family throws through HasSpecialCategory.
            return family.HasSpecialCategory(Constants.Categories.Sandbox);           
        }

        public static bool IsDocumentationSDK(this IFamily family)
        {
            if (family == null)
            {
                return false;
            }
            // Exact, case-sensitive match on the option name.
            return family.Options.Any(o => o.Name == "Documents (Foundation)");
        }

        public static bool IsUnityToolset(this IFamily family)
        {
            if (family == null)
            {
                return false;
            }
            // Null gives false, while a non-Family implementation throws at the cast.
            return ((Family)family).IsUnity;
        }

        public static bool IsBezelEngineToolset(this IFamily family)
        {
            if (family == null)
            {
                return false;
            }
            return ((Family)family).IsBezel;
        }

        public static bool IsSystemUpdaterToolset(this IFamily family)
        {
            if (family == null)
            {
                return false;
            }
            return ((Family)family).IsSystemUpdater;
        }

        public static IOption GetToolSet(this IFamily family)
        {
            // Throws when the family has no option in the sandbox category; check IsToolSet first.
            return family.Options.Where(o => o.Category.Id == Constants.Categories.Sandbox).First();
        }

        public static bool IsMasterable(this IFamily family)
        {
            // True when the Masterable bit is set among the family attributes, whatever other bits
            // are set.
            return ((Cyletec.NDI.Common.Models.IFamily)family).Attributes.HasFlag(FamilyAttributes.Masterable);
        }

        public static bool HasSpecialCategory(this IFamily family, Guid specialCategoryId)
        {
            if (family == null)
            {
                throw new ArgumentNullException("family");
            }
            return family.Options.Any(o => o.Category.Id == specialCategoryId);
        }

        public static IEnumerable<IPlatform> GetPlatforms(this IFamily family)
        {
            if (family == null)
            {
                throw new ArgumentNullException("family");
            }
            // Platforms are gathered from every release of the family, not only compatible ones,
            // and duplicates are removed.
            return ((Family)family).Releases.SelectMany(r => r.Platforms).Distinct();
        }

        public static bool IsUpgradeAvailable(this IFamily family)
        {
            var result = false;
            // Families read through a Recorder context never report an upgrade.
            if (((Family)family).Context is Recorder)
            {
                return result;
            }

            if (family.ReleaseInstalled == null || family.LatestRelease == null)
            {
                return result;
            }

            // No upgrade is offered when the installed release is no longer among the compatible
            // releases.
            if (!family.CompatibleReleases.Contains(family.ReleaseInstalled))
            {
                return result;
            }            
            // The installed and latest releases are compared by reference, so any compatible
            // installed release other than the latest counts as upgradable.
            result = family.ReleaseInstalled != family.LatestRelease;

            return result;
        }

        public static bool SupportsSemVer(this IFamily family)
        {
            // A family with no releases returns true, because All holds on an empty set.
            return family.Releases.All(r => ((Cyletec.NDI.Common.Models.IRelease)r).PackagingFormat == PackagingFormat.SemanticVersion);
        }

        public static bool IsDependentOnUnity(this IFamily family, Dictionary<Guid, bool> visited = null)
        {
            if (visited == null)
            {
                visited = new Dictionary<Guid, bool>();
            }
            if (visited.ContainsKey(family.Id))
            {
                return visited[family.Id];
            }
            // The current family is cached as false before recursion, so a cycle back to a
            // family still in progress reads the cache rather than recursing again.
            visited[family.Id] = false;
            // Cycle example: A depends on B and B on A. A is cached false, B asks about A and
            // reads false, so B's result rests only on its other dependencies; that value is then
            // cached for B.
            bool result = family.CompatibleReleases.Any(r =>
                                r.AllDependencies.Any(d =>
                                        ((Family)d.Family).IsUnity || IsDependentOnUnity(d.Family, visited)));
            visited[family.Id] = result;
            return result;
        }

        public static bool IsDependentOnBezel(this IFamily family, Dictionary<Guid, bool> visited = null)
        {
            if (visited == null)
            {
                visited = new Dictionary<Guid, bool>();
            }
            if (visited.ContainsKey(family.Id))
            {
                return visited[family.Id];
            }
            // Same caching and cycle handling as the Unity check, testing the Bezel flag instead.
            visited[family.Id] = false;
            bool result = family.CompatibleReleases.Any(r =>
                                r.AllDependencies.Any(d =>
                                        ((Family)d.Family).IsBezel || IsDependentOnBezel(d.Family, visited)));
            visited[family.Id] = result;
            return result;
        }

        public static bool IsDependentOn(this IRelease release, IRelease dependency)
        {
            // A direct dependency on the exact release returns true before any deeper search.
            if (release.AllDependencies.Contains(dependency))
            {
                return true;
            }
            // When the release depends on another release of the dependency's family, the search
            // stops there with false instead of looking deeper.
            if (release.AllDependencies.Select(d => d.Family).Contains(dependency.Family))
            {
                return false;
            }
            // Otherwise each dependency is searched depth-first, and the first true result ends
            // the search.
            foreach (IRelease d in release.AllDependencies)
            {
                if (d.IsDependentOn(dependency))
                {
                    return true;
                }
            }
            return false;
        }

        public static IRelease GetBestReleaseToInstallForUnity(this IFamily family, IRelease unity)
        {
            // Takes the first release, in the order of GetBestReleasesToInstall, that depends
            // directly or indirectly on the given release.
            return family.GetBestReleasesToInstall().FirstOrDefault(o => o.IsDependentOn(unity));
        }

    }
}
