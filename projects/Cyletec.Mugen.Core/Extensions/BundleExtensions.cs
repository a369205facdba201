/*
 * Decides which bundles fit a chosen SDK release and its selected add-ons, and reports what a
 * bundle would install. GetCompatibleBundlesInContext runs both current bundles and bundles
 * generated from legacy bundle options through GetCompatibleBundles. That method tests each
 * bundle's families and releases with GetCompatibleFamilyRelease, GetCompatibleRelease,
 * CompatibleAddons and IsValidAddonOrSdkRelease. GetInstallerState pairs each family a bundle
 * covers, and each family it depends on, with the bundle's own release and the first matching
 * release of an installation sequence. Trace logging of rejected bundles is governed by one static
 * flag shared by all callers.
 */
using Cyletec.Mugen;
using Cyletec.NDI.Common;
using static Cyletec.NDI.Common.Constants;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.Mugen.Extensions
{
    public static class BundleExtensions
    {
        /// <summary>
        /// Gathers current and legacy bundles compatible with sdkRelease, then optionally narrows
        /// them by product. A null context or SDK yields an empty sequence rather than null.
        /// </summary>
        public static IEnumerable<IBundle> GetCompatibleBundlesInContext(this IMugenContext context,
                                                                         IRelease sdkRelease,
                                                                         IEnumerable<IRelease> sdkAddons,
                                                                         IProduct product = null,
                                                                         bool enableLogging = false)
        {
            if (context == null ||
                sdkRelease == null)
            {
                return Enumerable.Empty<IBundle>();
            }
            // The flag is static, so logging turned on here also covers any other caller of these
            // helpers until it is reset below.
            EnableLogging = enableLogging;
            var bundles = GetCompatibleBundles(context.Bundles, sdkRelease, sdkAddons).ToList();
            // Legacy bundles are appended after the current ones, so the result lists current
            // bundles first.
            bundles.AddRange(GetCompatibleLegacyBundles(context.Releases, sdkRelease, sdkAddons));
            if (product != null)
            {
                bundles = FilterBundlesForProduct(bundles, product, sdkRelease, sdkAddons).ToList();
            }
            EnableLogging = false;
            return bundles;
        }

        /// <summary>
        /// Keeps only bundles that are not fully present in installationReleases: a bundle stays
        /// when at least one of its content or dependency families has no release in that list.
        /// Null or empty input on either side gives an empty result.
        /// </summary>
        public static IEnumerable<IBundle> FilterBundlesForInstallation(this IEnumerable<IBundle> bundles, IEnumerable<IRelease> installationReleases)
        {
            if (bundles.IsNullOrEmpty() || installationReleases.IsNullOrEmpty())
            {
                return Enumerable.Empty<IBundle>();
            }
            var filtered = new List<IBundle>();
            foreach (var bundle in bundles)
            {
                var installerState = bundle.GetInstallerState(installationReleases);
                // A null InstallationRelease means the sequence holds no release of that family.
                var missingContent = installerState.Contents.Select(c => c.InstallationRelease).Any(r => r == null);
                var missingDependencies = installerState.Dependencies.Select(c => c.InstallationRelease).Any(r => r == null);

                if (missingContent || missingDependencies)
                {
                    filtered.Add(bundle);
                }
            }
            return filtered;
        }

        /// <summary>
        /// Keeps bundles whose Toolsets list contains the chosen option. With no option the input
        /// sequence itself is returned, not a copy.
        /// </summary>
        public static IEnumerable<IBundle> FilterBundlesForToolset(this IEnumerable<IBundle> bundles, IOption toolsetOption)
        {
            //No toolset in selection. Just return the bundles.
            if (toolsetOption == null)
                return bundles;

            //We've got a toolset selected
            var filteredBundles = new List<IBundle>();

            // If a toolset is selected, hide all of the bundles that do not work with that toolset.
            foreach (var bundle in bundles)
            {
                if (bundle.Toolsets.Contains(toolsetOption))
                {
                    filteredBundles.Add(bundle);
                }
            }
            return filteredBundles;
        }

        private static IEnumerable<IBundle> FilterBundlesForProduct(IEnumerable<IBundle> bundles, IProduct product, IRelease sdkRelease, IEnumerable<IRelease> sdkAddons)
        {
            return bundles;
        }

        public static IEnumerable<BundleConflict> CheckForBundleConflicts(this IEnumerable<IBundle> bundles)
        {
            return Enumerable.Empty<BundleConflict>();
        }

        /// <summary>
        /// A bundle passes when it lists no families or at least one family yields a compatible
        /// release. It must also list no releases, or have at least one compatible release with
        /// every release passing IsValidAddonOrSdkRelease. Null bundles or a null SDK return null,
        /// not an empty list.
        /// </summary>
        public static IEnumerable<IBundle> GetCompatibleBundles(IEnumerable<IBundle> bundles,
                                                                IRelease sdkRelease,
                                                                IEnumerable<IRelease> sdkAddons)
        {
            if (bundles == null || sdkRelease == null)
            {
                return null;    //Filtered
            }         
            var filtered = new List<IBundle>();
            foreach (var bundle in bundles)
            {
                bool hasFamily = !bundle.Families.Any() || bundle.Families.Any(f => bundle.GetCompatibleFamilyRelease(f, sdkRelease, sdkAddons) != null);
                bool hasRelease = !bundle.Releases.Any() || bundle.Releases.Any(r => bundle.GetCompatibleRelease(r, sdkRelease, sdkAddons) != null);
                // Any() above needs only one compatible release, while this All() rejects a bundle
                // whose releases include, for example, another SDK release of the selected SDK's
                // own family.
                hasRelease &= !bundle.Releases.Any() || bundle.Releases.All(r => IsValidAddonOrSdkRelease(sdkRelease, sdkAddons, r));

                if (hasFamily && hasRelease)
                {
                    filtered.Add(bundle);
                }                
                else
                {
                    // A rejected bundle is only logged, and only when EnableLogging is set;
                    // nothing else records the rejection.
                    bundle.LogIncompatibility("Bundle does not have any family or release that is compatible with the selected SDK " + sdkRelease.Family.Name + " " + sdkRelease.Version);
                }
            }
            return filtered;
        }

        /// <summary>
        /// Legacy bundles are being deprecated and transitioned into the new Bundle format,
        /// but the DB needs to support them until the last environment that uses that new bundle exists.
        /// Legacy bundles are released as an option.
        /// Generate new bundles based on the option, put the selected one into a list, then filter.
        /// On Install, use the Environment record to determine what to show in the Uninstall window
        /// so that these bundles still appear
        /// </summary>
        /// <param name="releases"></param>
        /// <param name="sdkRelease"></param>
        /// <param name="sdkAddons"></param>
        /// <returns></returns>
        public static IEnumerable<IBundle> GetCompatibleLegacyBundles(IEnumerable<IRelease> releases,
                                                                      IRelease sdkRelease,
                                                                      IEnumerable<IRelease> sdkAddons)
        {
            if (releases == null || sdkRelease == null)
            {
                return null;    //Filtered
            }            
            var generatedBundles = new List<IBundle>();
            // Options come from the families of releases that are not RecorderOnly, and each
            // option in the bundle category is counted once even when several releases share a
            // family.
            var bundleOptions = releases.Where(r => !r.RecorderOnly)
                                        .Select(r => r.Family)
                                        .SelectMany(f => f.Options)
                                        .Distinct()
                                        .Where(o => o.Category.Id == Constants.Categories.Bundle);
            if (bundleOptions.Any())
            {
                foreach (var bundle in bundleOptions)
                {
                    var generatedBundle = new Bundle();
                    // The value returned by Clone is what gets kept, and it then goes through the
                    // same compatibility test as current bundles.
                    generatedBundles.Add(generatedBundle.Clone(bundle));
                }
            }
            return GetCompatibleBundles(generatedBundles, sdkRelease, sdkAddons);
        }

        /// <summary>
        /// Finds a release of family that works with the selected SDK, or null. An add-on mismatch
        /// rejects every family. An SDK family matches when it references the SDK release id,
        /// returning the SDK itself, or otherwise through its compatible release with the lowest
        /// Order. A family holding core add-ons defers to GetCompatibleRelease per release, and any
        /// other family needs a release whose compatibilities reference the SDK id.
        /// </summary>
        public static IRelease GetCompatibleFamilyRelease(this IBundle bundle,
                                                          IFamily family,
                                                          IRelease sdkRelease,
                                                          IEnumerable<IRelease> sdkAddons)
        {
            if (family == null || sdkRelease == null)
            {
                return null; //Filtered
            }
            // First check addon compat
            if (!bundle.CompatibleAddons(sdkRelease, sdkAddons))
            {
                return null; //Filtered
            }
            if (family.IsSDK)
            {
                if (family.ReleaseRefs.Any(g => g == sdkRelease.Id))
                {
                    return sdkRelease;
                }
                if (family.Releases.Any(r => r.CompatibleReleases.Any(g => g.Id == sdkRelease.Id)))
                {
                    // When several releases list the SDK as compatible, say with Order 3 and Order
                    // 1, the one with Order 1 is returned.
                    return family.Releases.Where(r => r.CompatibleReleases.Any(g => g.Id == sdkRelease.Id)).OrderBy(r => ((Cyletec.NDI.Common.Models.IRelease)r).Order).First();
                }
            }
            else if (family.Releases.Any(r => r.IsAddOnToCoreRelease()))
            {
                foreach (var release in family.Releases)
                {
                    var compatible = bundle.GetCompatibleRelease(release, sdkRelease, sdkAddons);
                    if (compatible != null)
                    {
                        return compatible;
                    }
                }
            }
            else
            {
                // We should have a release that has the SDK as a dependency since the family is not the SDK
                // or a special case of addons to a core
                                
                foreach (var release in family.Releases)
                {
                    // Releases are tried in family order and the first match wins, even if a later
                    // one would also fit.
                    if (release.Compatibilities.Any(c => c.PackageRefs.Contains(sdkRelease.Id)))
                    {
                        return release;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns release itself when it passes three checks in turn: add-ons agree, the release
        /// is a valid add-on or SDK choice, and at least one release of the SDK's family appears in
        /// its CompatibleReleases. RecorderOnly releases are always rejected without logging.
        /// </summary>
        public static IRelease GetCompatibleRelease(this IBundle bundle, IRelease release, IRelease sdkRelease, IEnumerable<IRelease> sdkAddons)
        {
            if (release == null || sdkRelease == null)
            {
                return null; //Filtered
            }
            if (!release.RecorderOnly)
            {
                // First check addon compat
                if (!bundle.CompatibleAddons(sdkRelease, sdkAddons))
                {
                    var sdkAddonsString = sdkRelease.AddOns.Any() ? string.Join(",", sdkRelease.AddOns.Select(a => a.Name)) : "[None]";
                    var selectedAddonsString = sdkAddons != null ? string.Join(",", sdkAddons.Select(a => a.Name)) : "[None]";
                    bundle.LogIncompatibility($"Addons '{sdkAddonsString}' and selected Addons '{selectedAddonsString}' do not match");
                    return null; //Filtered
                }
                if (!IsValidAddonOrSdkRelease(sdkRelease, sdkAddons, release))
                {
                    bundle.LogIncompatibility($"SDK/Core Addon '{release.DisplayName}' is not compatible with selected SDK '{sdkRelease.DisplayName}'");
                    return null; //Filtered
                }
                // Any release of the selected SDK's family counts, so a release listing only
                // another release of that family still passes here.
                if (sdkRelease.Family.Releases.Intersect(release.CompatibleReleases).Any())
                {
                    return release;
                }
                bundle.LogIncompatibility($"Release '{release.Name}' is not compatible with selected SDK '{sdkRelease.Name}'");                
            }
            return null;
        }

        /// <summary>
        /// Compares the SDK's own add-ons with the selected ones, skipping all checks when both are
        /// the same reference. Otherwise they conflict when one side has add-ons and the other has
        /// none, or when a selected add-on is missing from the SDK's list. Example: SDK add-ons
        /// {A,B} and selection {A} intersect to {A}, count 1 against 1, so they agree; selection
        /// {A,C} intersects to {A}, count 1 against 2, so they do not.
        /// </summary>
        private static bool CompatibleAddons(this IBundle bundle, IRelease sdkRelease, IEnumerable<IRelease> sdkAddons)
        {
            if (sdkRelease.AddOns != sdkAddons)
            {
                if (sdkRelease.AddOns.Any() && sdkAddons == null ||
                    !sdkRelease.AddOns.Any() && !sdkAddons.IsNullOrEmpty())
                {
                    bundle.LogIncompatibility("Release Addon (" + sdkRelease?.AddOns.Count() + ") SDK Addon (" + sdkAddons?.Count() + ") mismatch");
                    return false; // Mismatch
                }
                else if (sdkRelease.AddOns.Any() && sdkAddons != null &&
                        sdkRelease.AddOns.Intersect(sdkAddons).Count() != sdkAddons.Count())
                {
                    var sdkAddonsString = string.Join(",", sdkRelease.AddOns.Select(a => a.Name));
                    var sdkSelectedAddonsString = string.Join(",", sdkAddons.Select(a => a.Name));
                    bundle.LogIncompatibility($"Release Addon '{sdkAddonsString}' SDKAddon '{sdkSelectedAddonsString}' mismatch.");
                    return false; // Mismatch
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the bundle's installer view: one entry per content family, then one per
        /// dependency family not already among the contents. A null bundle or sequence returns
        /// null.
        /// </summary>
        public static BundleInstallerState GetInstallerState(this IBundle bundle,
                                                      IEnumerable<IRelease> installationSequence)
        {
            if (bundle == null || installationSequence == null)
            {
                return null; //Filtered
            }
            BundleInstallerState state = new BundleInstallerState();
            List<BundleReleaseState> contents = new List<BundleReleaseState>();
            List<BundleReleaseState> dependencies = new List<BundleReleaseState>();
            var bundleFamilies = bundle.GetBundleFamilies();
            var dependencyFamilies = bundle.GetDependencyFamilies();
            // Removing bundle families keeps a family from appearing both as content and as
            // dependency.
            dependencyFamilies = dependencyFamilies.Except(bundleFamilies);
            bundleFamilies.ForEach(f =>
            {
                contents.Add(bundle.GetInstallerReleaseState(installationSequence, f));
            });
            state.Contents = contents;

            dependencyFamilies.ForEach(f =>
            {
                dependencies.Add(bundle.GetInstallerReleaseState(installationSequence, f));
            });
            state.Dependencies = dependencies;
            return state;
        }

        /// <summary>
        /// BundleRelease is the first release the bundle lists for the family, and
        /// InstallationRelease the first release of the sequence in it; either may be null.
        /// </summary>
        private static BundleReleaseState GetInstallerReleaseState(this IBundle bundle, IEnumerable<IRelease> installationSequence, IFamily releasefamily)
        {
            return new BundleReleaseState()
            {
                Family = releasefamily,
                BundleRelease = bundle.GetBundleRelease(releasefamily),
                InstallationRelease = bundle.GetInstallationRelease(installationSequence, releasefamily)
            };
        }

        /// <summary>
        /// Gathers directly listed families plus the families of listed releases, then keeps only
        /// families that have at least one release compatible with the current environment, each
        /// once.
        /// </summary>
        private static IEnumerable<IFamily> GetBundleFamilies(this IBundle bundle)
        {
            List<IFamily> families = new List<IFamily>();
            foreach (var family in bundle.Families)
            {
                families.Add(family);
            }
            //Add families from releases
            foreach (var release in bundle.Releases)
            {
                families.Add(release.Family);
            }
            return families.SelectMany(f => f.Releases)
                           .Where(r => r.CurrentEnvironmentCompatible)
                           .Select(r => r.Family)
                           .Distinct().ToList();
        }

        /// <summary>
        /// Walks dependencies from each environment-compatible release of the bundle's families and
        /// from the bundle's own releases in those families. One visited list is shared across all
        /// calls, so a release is expanded at most once, which also stops dependency cycles.
        /// </summary>
        private static IEnumerable<IFamily> GetDependencyFamilies(this IBundle bundle)
        {
            var availableFamilies = bundle.GetBundleFamilies();
            var result = new List<IFamily>();
            var visited = new List<IRelease>();
            foreach (var family in availableFamilies)
            {
                foreach (var release in family.Releases)
                {
                    if (release.CurrentEnvironmentCompatible)
                    {
                        bundle.AppendDependencyFamilies(release, result, visited);                        
                    }                    
                }
            }
            foreach (var release in bundle.Releases.Where(r => availableFamilies.Contains(r.Family)))
            {
                if (release.CurrentEnvironmentCompatible)
                {
                    bundle.AppendDependencyFamilies(release, result, visited);
                }               
            }
            return result.Distinct().ToList();
        }

        /// <summary>
        /// Depth-first: marks release as visited, adds the families of its dependencies and
        /// recurses into every release of each of those families, whether or not that release is
        /// environment-compatible. Families may be added repeatedly; GetDependencyFamilies removes
        /// duplicates.
        /// </summary>
        private static void AppendDependencyFamilies(this IBundle bundle, IRelease release, List<IFamily> dependencyList, List<IRelease> visited)
        {
            //If we've visited, return.
            if (visited.Contains(release))
            {
                return;
            }
            // Marking before recursing is what ends the walk when two releases depend on each
            // other.
            visited.Add(release);
            
            var dependencies = release.AllDependenciesWithAddOnParents.Select(r => r.Family).Distinct();
            if (dependencies.Any())
            {
                dependencyList.AddRange(dependencies);
                foreach (var dependency in dependencies)
                {
                    //Recursively go through dependent family releases
                    foreach (var r in dependency.Releases)
                    {
                        bundle.AppendDependencyFamilies(r, dependencyList, visited);
                    }                    
                }                
            }
            // Add-ons that are not add-ons to a core release also pull in their parents' families
            // as dependencies.
            if (release.AddOnParents.Any() && !release.IsAddOnToCoreRelease())
            {
                // Convert to families
                var parents = release.AddOnParents.Select(a => a.Family).Distinct().ToList();
                dependencyList.AddRange(parents);
                foreach (var parent in parents)
                {
                    //Recursively go through dependent family releases
                    foreach (var r in parent.Releases)
                    {
                        bundle.AppendDependencyFamilies(r, dependencyList, visited);
                    }
                }
            }
        }

        /// <summary>
        /// From the installation sequence, for this family, get the first matching release in the family
        /// in the listed order
        /// </summary>
        /// <param name="bundle"></param>
        /// <param name="family"></param>
        /// <param name="InstallationSequence"></param>
        /// <returns></returns>
        private static IRelease GetFamilyRelease(this IBundle bundle, IFamily family, IEnumerable<IRelease> InstallationSequence)
        {
            return bundle.GetInstallationRelease(InstallationSequence, family);
        }

        private static IRelease GetBundleRelease(this IBundle bundle, IFamily family)
        {
            return bundle.Releases.Where(r => r.Family == family).FirstOrDefault();
        }

        /// <summary>
        /// Intersect keeps the order of installSequence, so the release that comes first in the
        /// sequence is picked: for a sequence [X2, X1] where both belong to family X, X2 is
        /// returned.
        /// </summary>
        private static IRelease GetInstallationRelease(this IBundle bundle, IEnumerable<IRelease> installSequence, IFamily family)
        {
            if (installSequence == null)
            {
                return null;
            }
            return installSequence.Intersect(family.Releases).FirstOrDefault();
        }

        /// <summary>
        /// Set only by GetCompatibleBundlesInContext; while false, LogIncompatibility writes
        /// nothing.
        /// </summary>
        private static bool EnableLogging { get; set; } = false;

        /// <summary>
        /// Personal helper function that searches for a release that is a valid candidate.
        /// This is needed because we can select required addons that do not show in our filtered list,
        /// but we also can not select anything for a family as we get a list of releases for each family above a certain SDK release.
        /// </summary>
        /// <param name="sdkRelease"></param>
        /// <param name="sdkAddons"></param>
        /// <param name="release"></param>
        /// <returns></returns>
        private static bool IsValidAddonOrSdkRelease(IRelease sdkRelease, IEnumerable<IRelease> sdkAddons, IRelease release)
        {
            // The selected SDK itself is always valid. A core add-on must be selected, offered by
            // the SDK and list the SDK as a parent. Any other release fails only when it is an SDK
            // of the selected SDK's family but a different release, for example 4.0 when 5.0 is
            // selected.
            if (release == sdkRelease)
            {
                return true;
            }
            if (release.IsAddOnToCoreRelease())
            {
                return sdkAddons != null &&
                           sdkAddons.Contains(release) &&
                           sdkRelease.AddOns.Contains(release) &&
                           release.AddOnParents.Contains(sdkRelease);
            }
            return (!release.IsSDK || release.Family != sdkRelease.Family || release == sdkRelease);
        }

        private static void LogIncompatibility(this IBundle bundle, string reason)
        {
            if (EnableLogging)
            {
                var log = "Bundle '" + bundle.Name + "' filtered as incompatible: " + reason;
                Logger.Instance.Log(log, ErrorLevel.TRACE, true);
            }
        }

        /// <summary>
        /// Sets IsSelected on the first item whose bundle name matches case-insensitively; pass
        /// select as false to clear it. Returns false, changing nothing, when no name matches.
        /// </summary>
        public static bool SelectBundle(this IEnumerable<SelectableItem<IBundle>> bundles, string bundleName, bool select = true)
        {
            bool result = false;
            if (bundles.Any(b => b.Item.Name.Equals(bundleName, StringComparison.InvariantCultureIgnoreCase)))
            {
                bundles.First(b => b.Item.Name.Equals(bundleName, StringComparison.InvariantCultureIgnoreCase)).IsSelected = select;
                result = true;
            }
            return result;
        }
    }
}
