/*
 * Extension methods that answer questions about a family: which recorded environments hold its
 * installed release, whether a typed version string names a real version, and what kind of family
 * it is from its options, categories or flags. Several methods cast to the concrete Family type to
 * reach its context, releases or Unity flag, so they need that implementation. IsToolSet and
 * GetToolSet both look for an option in the Sandbox category. IsUpgradeAvailable weighs the
 * installed, latest and compatible releases together.
 */
using System.Collections.Generic;
using System.Linq;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Constants;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.UI;

namespace Cyletec.Mugen.Extensions
{
    public static class FamilyExtensions
    {
        /// <summary>
        /// Returns an empty list when there is no context or no environments. An environment
        /// matches when one of its installed releases has the same Id as the family's installed
        /// release and it is recorded. With no installed release, nothing matches.
        /// </summary>
        public static IList<IEnvironmentInfo> GetEnvironmentsWhereInstalled(this IFamily family)
        {
            Family thisFamily = (Family)family;
            if (thisFamily.Context == null || thisFamily.Context.Environments == null || !thisFamily.Context.Environments.Any())
            {
                return new List<IEnvironmentInfo>();
            }

            return thisFamily.Context.Environments.Where(environment =>
                   environment.InstalledReleases != null &&
                   environment.InstalledReleases.Any(r => r != null && thisFamily.ReleaseInstalled != null && r.Id.Equals(thisFamily.ReleaseInstalled.Id)))
                    .Where(e => e.IsRecorded).ToList();
        }

        /// <summary>
        /// False for empty input and for the localized Reinstall, Uninstall and formatted Rollback
        /// labels, compared with current-culture rules. Any other text is accepted.
        /// </summary>
        public static bool VersionCanBeSet(this IFamily family, string version)
        {
            if (string.IsNullOrEmpty(version) || version.Equals(Localization.InstallerDesktopView_Reinstall, System.StringComparison.CurrentCulture) || version.Equals(Localization.InstallerDesktopView_Uninstall, System.StringComparison.CurrentCulture))
            {
                return false;
            }

            if (family.RollbackRelease != null && version.Equals(string.Format(Localization.InstallerDesktopView_Rollback, family.RollbackRelease.Version), System.StringComparison.CurrentCulture))
            {
                return false;
            }

            return true;
        }

        public static bool IsReleaseInstalled(this IFamily family)
        {
            return !string.IsNullOrEmpty(family.VersionInstalled);
        }

        public static bool IsToolSet(this IFamily family)
        {
            return family.HasSpecialCategory(Categories.Sandbox);
        }

        public static bool IsDocumentationSDK(this IFamily family)
        {
            if (family == null)
            {
                return false;
            }

             return family.Options.Any(o => o.Name == "Documents (Foundation)");
        }

        public static bool IsUnityToolset(this IFamily family)
        {
            if (family == null)
            {
                return false;
            }
            
            return ((Family)family).IsUnity;
        }

        /// <summary>
        /// First throws when no option is in the Sandbox category, so check IsToolSet beforehand.
        /// </summary>
        public static IOption GetToolSet(this IFamily family)
        {
            return family.Options.Where(o => o.Category.Id == Categories.Sandbox).First();
        }

        public static bool IsMasterable(this IFamily family)
        {
            return family.Attributes.HasFlag(FamilyAttributes.Masterable);
        }

        /// <summary>
        /// A null family throws ArgumentNullException here, whereas IsDocumentationSDK and
        /// IsUnityToolset return false for null.
        /// </summary>
        public static bool HasSpecialCategory(this IFamily family, System.Guid specialCategoryId)
        {
            if (family == null)
            {
                throw new System.ArgumentNullException("family");
            }

            return family.Options.Any(o => o.Category.Id == specialCategoryId);
        }

        public static IEnumerable<IPlatform> GetPlatforms(this IFamily family)
        {
            if (family == null)
            {
                throw new System.ArgumentNullException("family");
            }

            return ((Family)family).Releases.SelectMany(r => r.Platforms).Distinct();
        }

        /// <summary>
        /// False for a recorder context, a missing installed or latest release, or an installed
        /// release outside CompatibleReleases. Otherwise the two releases are compared with
        /// interface ==, which is reference equality.
        /// </summary>
        public static bool IsUpgradeAvailable(this IFamily family)
        {
            bool ret = false;
            if (((Family)family).Context is Recorder)
            {
                return ret;
            }

            if (family.ReleaseInstalled == null || family.LatestRelease == null)
            {
                return ret;
            }

            if (!family.CompatibleReleases.Contains(family.ReleaseInstalled))
            {
                return ret;
            }

            ret = (family.ReleaseInstalled != family.LatestRelease);
            return ret;
        }

        /// <summary>
        /// All returns true for a family with no releases.
        /// </summary>
        public static bool SupportsSemVer(this IFamily family)
        {
            return family.Releases.All(r => r.PackagingFormat == PackagingFormat.SemVer);
        }
    }
}
