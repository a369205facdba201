using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.TORRALIX.Common;
using Cyletec.TORRALIX.Utilities.Extensions;

namespace Cyletec.Mugen.Extensions
{
    public class BundleConflict
    {
        public IBundle Bundle { get; set; }
        public IEnumerable<IRelease> Releases { get; set; }
    }

    public class BundleReleaseState
    {
        public IFamily Family { get; set; }
        public IRelease BundleRelease { get; set; }
        public IRelease InstallationRelease { get; set; }
    }

    public class BundleInstallerState
    {
        public IEnumerable<BundleReleaseState> Contents { get; set; }
        public IEnumerable<BundleReleaseState> Dependencies { get; set; }
    }

    /// <summary>
    /// Filters bundles against a chosen SDK release and its add-ons, and works out which families
    /// each bundle still needs installed.
    /// </summary>
    public static class BundleExtensions
    {
        // Used to log why a bundle has been filtered.  It must always default 
        // to false, and gets reset in GetCompatibleBundlesInContext.
        static bool EnableLogging { get; set; } = false;

        /// <summary>
        /// Get all compatible bundles within a given context and a selected 
        /// SDK, CoreAddon(s), and Product.  This first determines the list of 
        /// compatible bundles and compatible legacy bundles, then applies the
        /// Product filtering when a Product is given.
        /// If the Product == null, this step is skipped, returning the original 
        /// list of compatible bundles.
        /// </summary>
        /// <returns>The compatible bundles in context.</returns>
        /// <param name="context">Context.</param>
        /// <param name="sdkRelease">Sdk release.</param>
        /// <param name="sdkAddons">Sdk addons.</param>
        /// <param name="product">Product.</param>
        /// <param name="enableLogging">If set to <c>true</c> enable logging.</param>
        public static IEnumerable<IBundle> GetCompatibleBundlesInContext(
            this IMugenContext context,
            IRelease sdkRelease,
            IEnumerable<IRelease> sdkAddons,
            IProduct product = null,
            bool enableLogging = false)
        {
            if (context == null || sdkRelease == null)
                return Enumerable.Empty<IBundle>();

            // Logging is a static flag, so two concurrent calls can switch each other's logging on
            // or off. It is reset only on the normal return path; an exception here leaves it set.
            EnableLogging = enableLogging;

            var bundles = GetCompatibleBundles(context.Bundles, sdkRelease, sdkAddons).ToList();
            // Legacy bundles are built from release options and appended after the regular
            // bundles. Neither list is de-duplicated, so a bundle can appear twice.
            bundles.AddRange(GetCompatibleLegacyBundles(context.Releases, sdkRelease, sdkAddons));

            if (product != null)
                bundles = FilterBundlesForProduct(bundles, product, sdkRelease, sdkAddons).ToList();

            EnableLogging = false;
            return bundles;
        }

        /// <summary>
        /// Filters the bundles for installation.  A Bundle is kept when any of its 
        /// content or dependency families has no matching release among the 
        /// releases that will be installed.
        /// </summary>
        /// <returns>The bundles for installation.</returns>
        /// <param name="bundles">Bundles with which to filter.</param>
        /// <param name="installationReleases">Releases that will be installed.</param>
        public static IEnumerable<IBundle> FilterBundlesForInstallation(
            this IEnumerable<IBundle> bundles,
            IEnumerable<IRelease> installationReleases)
        {
            // Returns an empty result when either input is null or empty. A bundle is kept only
            // when at least one of its families has no release in the installation list.
            if (bundles.IsNullOrEmpty() || installationReleases.IsNullOrEmpty())
                return Enumerable.Empty<IBundle>();

            List<IBundle> compatibleBundles = new List<IBundle>();
            foreach (var bundle in bundles)
            {
                var installerState = bundle.GetInstallerState(installationReleases);

                var missingBundleRelease =
                    installerState.Contents.Select(c => c.InstallationRelease).Any(r => r == null);

                var missingDependencyRelease =
                    installerState.Dependencies.Select(c => c.InstallationRelease).Any(r => r == null);
                
                if (missingBundleRelease || missingDependencyRelease)
                    compatibleBundles.Add(bundle);
            }

            return compatibleBundles;
        }

        /// <summary>
        /// Product specific filtering of bundles.  Currently all bundles are passed through.
        /// </summary>
        /// <returns>The Bundles filtered for the Product.</returns>
        /// <param name="bundles">Bundles.</param>
        /// <param name="product">Product.</param>
        /// <param name="sdkRelease">Release.</param>
        /// <param name="sdkAddons">Extensions.</param>
        static IEnumerable<IBundle> FilterBundlesForProduct(
            IEnumerable<IBundle> bundles,
            IProduct product,
            IRelease sdkRelease,
            IEnumerable<IRelease> sdkAddons)
        {
            return bundles;
        }

        /// <summary>
        /// Checks the given bundles for conflicting release references.  Currently no 
        /// conflicts are reported.
        /// </summary>
        /// <returns>The bundle conflicts.</returns>
        /// <param name="bundles">Bundles.</param>
        public static IEnumerable<BundleConflict> CheckForBundleConflicts(IEnumerable<IBundle> bundles)
        {
            return Enumerable.Empty<BundleConflict>();
        }

        public static IEnumerable<IBundle> GetCompatibleBundles(
            IEnumerable<IBundle> bundles,
            IRelease sdkRelease,
            IEnumerable<IRelease> sdkAddons)
        {
            // Returns null rather than an empty list on bad input, so callers have to check for
            // null.
            if (bundles == null || sdkRelease == null)
                return null;
            var compatibleBundles = new List<IBundle>();

            // A bundle with no families and no extra releases passes both checks, so an empty
            // bundle always counts as compatible.
            foreach (var bundle in bundles)
            {
                // Essentially, is there a valid Compatible Release in a family inside this Bundle.
                var familyLogic = !bundle.Families.Any() ||
                                  bundle.Families.Any(f => bundle.GetCompatibleFamilyRelease(
                                                           f, sdkRelease, sdkAddons) != null); ;

                // Essentially, is there a valid Compatible Release Version in any extra family in this Bundle.
                var versionLogic = (!bundle.Releases.Any()) ||
                                   bundle.Releases.Any(r => bundle.GetCompatibleRelease(
                                                            r, sdkRelease, sdkAddons) != null);

                // Additionally, if this bundle contains an extra Recorder Release, then it 
                // needs to NOT filter up *any* releases in that bundle that are Core-Addons
                // that are incompatible with this Core.
                versionLogic &= !bundle.Releases.Any() || bundle.Releases.All(
                                r => IsValidAddonOrSdkRelease(
                                     sdkRelease, sdkAddons, r));

                if (familyLogic && versionLogic)
                    compatibleBundles.Add(bundle);
                else
                {
                    LogIncompatibility(bundle, string.Format(
                        "Bundle does not have any family or release that is compatible with the selected SDK {0} {1}",
                        sdkRelease.Family.Name, sdkRelease.Version
                    ));
                }
            }
            return compatibleBundles;
        }

        public static IEnumerable<IBundle> GetCompatibleLegacyBundles(IEnumerable<IRelease> releases, IRelease sdkRelease, IEnumerable<IRelease> sdkAddons)
        {
            if (releases == null || sdkRelease == null)
                return null;

            var legacyBundles = new List<IBundle>();

            // Only families of releases that are not recorder-only are used. Their options in the
            // Bundle category are taken once each and cloned into new Bundle objects.
            var legacy_bundles = (from r in releases.Where(r => !r.RecorderOnly)
                                  select r.Family)
                                  .SelectMany(f => f.Options)
                                  .Distinct()
                                  .Where(o => o.Category.Id == Constants.Categories.Bundle);
            if(legacy_bundles.Any())
            {
                foreach (var o in legacy_bundles)
                {
                    Bundle bundle = new Bundle();
                    legacyBundles.Add(bundle.Clone(o));
                }
            }

            return GetCompatibleBundles(legacyBundles, sdkRelease, sdkAddons);
        }

        /// <summary>
        /// Returns the release from this family that suits the selected SDK and add-ons, or null.
        /// The add-on check runs first, so any add-on mismatch rejects every family.
        /// </summary>
        public static IRelease GetCompatibleFamilyRelease(
            this IBundle bundle,
            IFamily family,
            IRelease sdkRelease,
            IEnumerable<IRelease> sdkAddons)
        {
            if (family == null || sdkRelease == null)
                return null;

            // Check if the addons are considered compatible.
            if (!bundle.CompatibleAddons(sdkRelease, sdkAddons))
                return null;

            // If the Core Release is null, or this family is not the Core SDK, then
            // we're only interested in the Release that matches the SDK Version.
            if (family.IsSDK)
            {
                // If the list of Release Guids contains the Sdk Release ID, than it's 
                // a legacy Release which actually includes it's own Sdk in it's zip and
                // must be compatible.  Otherwise, test the Compatibilities.
                if (family.ReleaseRefs.Any(g => g == sdkRelease.Id))
                    return sdkRelease;

                // Sometimes, there may be an Addon that has been included, so we need to 
                // check the Addons as well, just in case.
                if (family.Releases.Any(ar => ar.CompatibleReleases.Any(g => g.Id == sdkRelease.Id)))
                {
                    // When several releases qualify, the one with the lowest Order wins.
                    return family.Releases.Where(ar => ar.CompatibleReleases.Any(g => g.Id == sdkRelease.Id))
                                          .OrderBy(r => r.Order).First();
                }
            }
            else
            {
                // Need to check if any of the Releases in Question are Addons, and then
                // if they are, check them after all predecessor Core-Releases.  Otherwise, 
                // grab the first compatible Release that is not an Addon.
                if (family.Releases.Any(r => r.IsAddOnToCoreRelease()))
                {
                    // Returns the first match in the family's own release order, not by Order.
                    foreach (var release in family.Releases)
                    {
                        var compatibleRelease = bundle.GetCompatibleRelease(release, sdkRelease, sdkAddons);
                        if (compatibleRelease != null)
                            return compatibleRelease;
                    }
                }
                else
                {
                    foreach (var release in family.Releases)
                    {
                        if (release.Compatibilities.Any(c => c.PackageRefs.Contains(sdkRelease.Id)))
                            return release;
                    }
                }

            }
            return null;
        }

        public static IRelease GetCompatibleRelease(
            this IBundle bundle,
            IRelease release, 
            IRelease sdkRelease,
            IEnumerable<IRelease> sdkAddons)
        {
            if (release == null || sdkRelease == null)
                return null;

            // Recorder Only releasess should be filtered out regardless.
            if (!release.RecorderOnly)
            {
                if (!bundle.CompatibleAddons(sdkRelease, sdkAddons))
                {
                    var releaseAddonsNullList = sdkRelease.AddOns.Any()
                                                ? string.Join(",", sdkRelease.AddOns.Select(a => a.Name)) : "[None]";
                    var sdkAddonsNullList = (sdkAddons == null) ? "[None]" : string.Join(",", sdkAddons.Select(a => a.Name));

                    LogIncompatibility(bundle, "Addons '" + releaseAddonsNullList + "' and selected Addons '" + 
                                       sdkAddonsNullList + "' do not match");
                    return null;
                }

                // If this is an Addon, or the Sdk Release itself, then it must be compatible.
                if (!IsValidAddonOrSdkRelease(sdkRelease, sdkAddons, release))
                {
                    LogIncompatibility(bundle, "SDK/Core Addon '" + release.DisplayName + "' is not compatible with selected SDK '" + 
                                       sdkRelease.DisplayName + "'");
                    return null;
                }

                // Is the Release Compatible with it's OWN family, and is it Compatible with the Selected Sdk.
                if (release.CompatibleReleases.Any(c => c.Id == sdkRelease.Id))
                    return release;

                LogIncompatibility(bundle, "Release '" + release.Name + "' is not compatible with selected SDK '" + sdkRelease.Name + "'");
            }

            return null;
        }

        /// <summary>
        /// The selections match when the SDK's add-ons and the selected add-ons are the same
        /// reference, both empty or null, or every selected add-on belongs to the SDK. A selection
        /// that is a subset of the SDK's add-ons is accepted. For example, SDK add-ons {A,B} with
        /// selection {A} pass, but selection {A,C} fails. sdkRelease.AddOns must not be null.
        /// </summary>
        static bool CompatibleAddons(this IBundle bundle, IRelease sdkRelease, IEnumerable<IRelease> sdkAddons)
        {
            if (sdkRelease.AddOns != sdkAddons)
            {
                // Null == Null is true.
                if ((sdkRelease.AddOns.Any() && sdkAddons == null) ||
                    !sdkRelease.AddOns.Any() && sdkAddons != null && sdkAddons.Any())
                {
                    bundle.LogIncompatibility("Release Addon (" + sdkRelease?.AddOns.Count() + ") SDK Addon (" 
                                              + sdkAddons?.Count() + ") mismatch");
                    return false;
                }

                if (sdkRelease.AddOns.Any() && sdkAddons != null &&
                    sdkRelease.AddOns.Intersect(sdkAddons).Count() != sdkAddons.Count())
                {
                    var releaseAddons = string.Join(",", sdkRelease.AddOns.Select(a => a.Name));
                    var selectedAddons = string.Join(",", sdkAddons.Select(a => a.Name));
                    bundle.LogIncompatibility("Release Addon '" + releaseAddons + "' SDKAddon '" + 
                                              selectedAddons + "' mismatch.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Contents are the bundle's families that have a release compatible with the current
        /// environment. Dependencies are the families reached from those releases, minus the
        /// content families. Both lists always come back non-null unless an input is null.
        /// </summary>
        public static BundleInstallerState GetInstallerState(
            this IBundle bundle,
            IEnumerable<IRelease> installationSequence)
        {
            if (bundle == null || installationSequence == null)
                return null;

            BundleInstallerState installerState = new BundleInstallerState();

            var contents = new List<BundleReleaseState>();
            var dependencies = new List<BundleReleaseState>();

            var bundleFamilies = bundle.GetBundleFamilies();
            var dependencyFamilies = bundle.GetDependencyFamilies();

            dependencyFamilies = dependencyFamilies.Except(bundleFamilies);

            bundleFamilies.ForEach(f => { contents.Add(bundle.GetInstallerReleaseState(installationSequence, f)); });
            installerState.Contents = contents;

            dependencyFamilies.ForEach(f => { dependencies.Add(bundle.GetInstallerReleaseState(installationSequence, f)); });
            installerState.Dependencies = dependencies;

            return installerState;
        }

        static BundleReleaseState GetInstallerReleaseState(
            this IBundle bundle, IEnumerable<IRelease> installationSequence, IFamily releasefamily)
        {
            return new BundleReleaseState
            {
                Family = releasefamily,
                BundleRelease = bundle.GetBundleRelease(releasefamily),
                InstallationRelease = bundle.GetInstallationRelease(
                    installationSequence, releasefamily)
            };
        }

        static IEnumerable<IFamily> GetBundleFamilies(this IBundle bundle)
        {
            List<IFamily> familyList = new List<IFamily>();

            foreach (var f in bundle.Families)
                familyList.Add(f);

            foreach (var r in bundle.Releases)
                familyList.Add(r.Family);
            
            // A listed family with no release compatible with the current environment is dropped
            // from the result.
            return familyList.SelectMany(f => f.Releases)
                             .Where(r => r.CurrentEnvironmentCompatible)
                             .Select(r => r.Family)
                             .Distinct().ToList();
        }

        static IEnumerable<IFamily> GetDependencyFamilies(this IBundle bundle)
        {
            var availableFamilies = bundle.GetBundleFamilies();

            List<IFamily> dependencyList = new List<IFamily>();
            List<IRelease> visited = new List<IRelease>();

            foreach (var family in availableFamilies)
            {
                foreach (var r in family.Releases)
                {
                    if (r.CurrentEnvironmentCompatible)
                        bundle.AppendDependencyFamilies(r, dependencyList, visited);
                }
            }

            // Extra bundle releases are walked only when their family survived the environment
            // filter above.
            foreach (var r in bundle.Releases.Where(r => availableFamilies.Contains(r.Family)))
            {
                if (r.CurrentEnvironmentCompatible)
                    bundle.AppendDependencyFamilies(r, dependencyList, visited);
            }

            return dependencyList.Distinct().ToList();
        }

        /// <summary>
        /// Walks dependencies depth first. The shared visited list stops cycles, such as add-on
        /// families that point back to this release, and keeps each release from being expanded
        /// twice.
        /// </summary>
        static void AppendDependencyFamilies(this IBundle bundle, IRelease release, List<IFamily> dependencyList,
                                             List<IRelease> visited)
        {
            if (visited.Contains(release))
                return;

            // Had to move this here, since when we are appending the dependencies of the 
            // Add-on families, they can contain dependencies back to this same release.
            visited.Add(release);

            /* If the release is a regular release, grab all dependencies of directly
             * dependent Core-Releases (including Core-Addons) and Dependant Add-On 
             * releases. */
            var collection = release.AllDependenciesWithAddOnParents.Select(r => r.Family).Distinct();

            if (collection.Any())
            {
                dependencyList.AddRange(collection);

                foreach (var family in collection)
                {
                    foreach (var r in family.Releases)
                    {
                        // To get the "AddOnParents of a release", IE: GetReleaseDependencies, check
                        // the below call.  This returns any Add-On family that defines
                        // a release in this family, as a compatible parent.
                        bundle.AppendDependencyFamilies(r, dependencyList, visited);
                    }
                }
            }
 
            // Add-ons to a core release skip the walk up to their parent families, so the core SDK
            // family is not pulled in as a dependency through its add-ons.
            if (release.AddOnParents.Any() && !release.IsAddOnToCoreRelease())
            {
                var addOnParents = release.AddOnParents.Select(a => a.Family).Distinct();
                dependencyList.AddRange(addOnParents);

                foreach (var family in addOnParents)
                {
                    foreach (var r in family.Releases)
                    {
                        // To get the "AddOnParents of a release", IE: GetReleaseDependencies, check
                        // the below call.  This returns any Add-On family that defines
                        // a release in this family, as a compatible parent.
                        bundle.AppendDependencyFamilies(r, dependencyList, visited);
                    }
                }
            }
        }

        static IRelease GetFamilyRelease(this IBundle bundle, IFamily family, IEnumerable<IRelease> InstallationSequence)
        {
            return bundle.GetInstallationRelease(InstallationSequence, family);
        }

        static IRelease GetBundleRelease(this IBundle bundle, IFamily family)
        {
            return bundle.Releases.Where(r => r.Family == family).FirstOrDefault();
        }

        static IRelease GetInstallationRelease(this IBundle bundle, IEnumerable<IRelease> installSequence, IFamily family)
        {
            if (installSequence == null)
                return null;
            // Returns the first release in the installation order that belongs to the family, or
            // null when none does.
            return installSequence.Intersect(family.Releases).FirstOrDefault();
        }

        /// <summary>
        /// This function determines whether a release is valid as an Addon 
        /// (either core or sdk), or if it represents the Sdk itself.
        /// </summary>
        /// <returns><c>true</c>, if add on to core or sdk, <c>false</c> otherwise.</returns>
        /// <param name="sdkRelease">Sdk release.</param>
        /// <param name="sdkAddons">Sdk addons.</param>
        /// <param name="release">Release.</param>
        static bool IsValidAddonOrSdkRelease(IRelease sdkRelease,
                                             IEnumerable<IRelease> sdkAddons, IRelease release)
        {
            // Returns true for the SDK itself. A core add-on passes only if it is selected,
            // belongs to the SDK, and names the SDK as its parent. Any other SDK-family release is
            // rejected, and all other releases pass.
            if (release == sdkRelease)
                return true;

            if (release.IsAddOnToCoreRelease())
            {
                return sdkAddons != null &&
                       sdkAddons.Contains(release) &&
                       sdkRelease.AddOns.Contains(release) &&
                       release.AddOnParents.Contains(sdkRelease);
            }

            return (!release.IsSDK || (release.Family != sdkRelease.Family) || (release == sdkRelease));
        }

        static void LogIncompatibility(this IBundle bundle, string reason)
        {
            if (EnableLogging)
            {
                string reasonStr = "Bundle '" + bundle.Name + "' filtered as incompatible: " + reason;
                Logger.Instance.Log(reasonStr, ErrorLevel.INFO);
            }
        }
    }
}
