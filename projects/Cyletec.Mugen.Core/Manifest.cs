/*
 * Holds one installer manifest and builds a merged copy of it from a recorder's state. Clone
 * builds a new Manifest by cloning each release, family, platform, category, region, bundle,
 * product and environment through the base Add methods. Join starts from that clone, adds recorder
 * items the copy lacks (marked RecorderOnly), prunes dependency references to absent releases,
 * then calls Initialize and resets every family. SetEnvironment pushes one environment into all
 * families, then rebuilds SelectedReleases and reruns compatibility filtering, so these calls all
 * share the families' selection state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen
{
    public class Manifest : MugenContextBase, IManifest
    {
        #region Public Fields

        /// <summary>
        /// Maps each supported locale code, written with an underscore, to the name shown for it;
        /// only two codes are listed.
        /// </summary>
        public static readonly Dictionary<string, string> Locales = new Dictionary<string, string>
        {
            { "en_US", "English" },
            { "ja_JP", "Japanese (日本語)" }
        };

        public static readonly Dictionary<string, string> ISOToLiferayLocales = Liferay.ISOToLiferayLocales;

        /// <summary>
        /// A single shared instance made by the parameterless constructor, so every holder of Empty
        /// sees the same object.
        /// </summary>
        public static readonly IManifest Empty = new Manifest();

        #endregion Public Fields

        #region Public Properties

        public int SchemaVersion { get; set; }

        public string Name { get; set; }

        public string BaseUrl { get; set; }

        public string UpdateUrl { get; set; }

        public bool ClientUpdateRequired { get; set; }

        public virtual string TelemetrySettings { get; set; }

        public virtual string TelemetrySettingsIV { get; set; }

        public virtual string Tag { get; set; }

        /// <summary>
        /// Releases chosen for the current session; cleared and refilled by SetSelectedReleases and
        /// then read by SetSdkCompatibility. Being a hash set, entries equal under the release's
        /// own equality are kept once.
        /// </summary>
        public ISet<IRelease> SelectedReleases { get; } = new HashSet<IRelease>();

        #endregion Public Properties

        #region Public Constructors

        public Manifest()
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Divides by 1024 while the rounded quotient is still at least 1, counting steps to pick
        /// the unit. Example: 1536 gives 1536/1024 = 1.5, which rounds to 2, so one step gives 1.5
        /// with the kilo unit; the next quotient rounds to 0 and stops. The output is "{value:n1}
        /// {unit}" in the current culture.
        /// </summary>
        public static string sizeConverter(UInt64 value)
        {
            // The position of each unit must match the number of divisions; UInt64.MaxValue takes
            // six steps (about 16 of the exa unit), so the index stays inside the nine entries.
            string[] suffixes = { Localization.InstallerModel_UnitsBytes, Localization.InstallerModel_UnitsKilo, Localization.InstallerModel_UnitsMega, Localization.InstallerModel_UnitsGiga,
                                  Localization.InstallerModel_UnitsTera, Localization.InstallerModel_UnitsPeta, Localization.InstallerModel_UnitsExa, Localization.InstallerModel_UnitsZetta, Localization.InstallerModel_UnitsYotta
                                };
            int i = 0;

            var dValue = (decimal)value;
            // Rounding makes the loop step up once the quotient reaches a half: 600 bytes gives
            // 0.586, which rounds to 1, so it prints 0.6 with the kilo unit. Decimal Math.Round
            // rounds halves to even, so exactly 512 gives 0.5, which rounds to 0 and stays as
            // 512.0 bytes.
            while (Math.Round(dValue / 1024) >= 1)
            {
                dValue /= 1024;
                i++;
            }

            return string.Format("{0:n1} {1}", dValue, suffixes[i]);
        }

        /// <summary>
        /// Only the five scalar properties set here are copied; Name and the telemetry properties
        /// stay unset, and SelectedReleases starts empty in the copy.
        /// </summary>
        public IManifest Clone()
        {
            var newManifest = new Manifest
            {
                BaseUrl = BaseUrl,
                UpdateUrl = UpdateUrl,
                ClientUpdateRequired = ClientUpdateRequired,
                SchemaVersion = SchemaVersion,
                Tag = Tag
            };

            // Each child is cloned before it is added, so the collections of the copy hold
            // different instances from this manifest's own.
            foreach (var package in Releases)
            {
                var clonedPackage = package.Clone();
                newManifest.AddRelease(clonedPackage);
            }

            foreach (var packageGroup in Families)
            {
                var clonedGroup = packageGroup.Clone();
                newManifest.AddFamily(clonedGroup);
            }

            foreach (var platform in Platforms)
            {
                var clonedPlatform = platform.Clone();
                newManifest.AddPlatform(clonedPlatform);
            }

            foreach (var category in Categories)
            {
                Category clonedCategory = category.Clone() as Category;
                newManifest.AddCategory(clonedCategory);
            }

            foreach (var region in Regions)
            {
                Region clonedRegion = ((Region)region).Clone();
                newManifest.AddRegion(clonedRegion);
            }

            foreach (var bundle in Bundles)
            {
                var clonedBundle = ((Bundle)bundle).Clone();
                newManifest.AddBundle((Bundle)clonedBundle);
            }

            foreach (var product in Products)
            {
                var clonedProduct = ((Product)product).Clone();
                newManifest.AddProduct((Product)clonedProduct);
            }

            foreach (var environment in Environments)
            {
                // Environments are cloned through their own Clone overload with a null argument,
                // unlike the parameterless clones above.
                var clonedEnvironment = ((EnvironmentInfo)environment).Clone(null);
                newManifest.AddEnvironment(clonedEnvironment);
            }

            return newManifest;
        }

        // Join package list stored in recorder into manifest
        public virtual IManifest Join(IRecorder recorder)
        {
            // Let's clone the manifest (as we won't touch the client manifest!)
            var newManifest = (Manifest)Clone();

            // For easier access, let's put them into flat lists
            var packages = newManifest.Releases.ToList();
            // These lists are snapshots taken before merging. AddMissingPackages appends new
            // releases and families to packages and packageGroups, so the compatibility and
            // dependency passes that follow also reach releases that exist only in the recorder.
            var packageGroups = newManifest.Families.ToList();
            var platforms = newManifest.Platforms.ToList();
            var categories = newManifest.Categories.ToList();

            // Let's start by comparing what's in recorder vs what's in manifest for packages
            AddMissingPackages(newManifest, recorder.Releases.ToList(), packages, packageGroups);

            // Compatible packages can be in the recorder but not in the master client, we need to add them
            AddMissingCompatibilities(recorder.Releases.ToList(), packages);

            // same for dependencies
            AddMissingDependencies(recorder.Releases.ToList(), packages);

            // same for runtime dependencies
            AddMissingRuntimeDependencies(recorder.Releases.ToList(), packages);

            // same for platforms
            AddMissingPlatforms(newManifest, recorder.Platforms.ToList(), platforms);

            // same for categories
            AddMissingCategories(newManifest, recorder.Categories.ToList(), categories);

            // same for environments
            AddMissingEnvironments(newManifest, recorder);

            // remove package dependencies that are not referenced anywhere
            CleanUpDependencies(newManifest.Releases);

            // Initialize again because we've changed state
            newManifest.Initialize();

            // For now, assign the recorder to the group
            newManifest.Families.ForEach(f => ((Family)f).Recorder = recorder);

            // Copies the Environment attribute onto the merged release with the same id. The
            // indexer expects that id to be present in the merged set by this point.
            recorder.Releases.Where(r => r.Attributes.HasFlag(ReleaseAttributes.Environment))
                .ForEach(r => ((Release)newManifest.Releases[r.Id]).Attributes |= ReleaseAttributes.Environment);

            // Reset runs last, after Initialize, the Recorder assignment and the attribute copy,
            // so each family rebuilds from the final merged state.
            foreach (var group in newManifest.Families)
            {
                group.Reset(true);
            }

            return newManifest;
        }

        /// <summary>
        /// Unlike the other passes, this one compares no ids; each recorder environment is cloned
        /// with a null argument and handed to AddEnvironment.
        /// </summary>
        private static void AddMissingEnvironments(Manifest manifest, IRecorder recorder)
        {
            foreach (var environment in recorder.Environments)
            {
                var clonedEnvironement = environment.Clone(null);
                manifest.AddEnvironment(clonedEnvironement);
            }
        }

        /// <summary>
        /// Walks recorder releases that PackageEqualityComparer finds absent from the manifest,
        /// clones each one as RecorderOnly, and makes sure its family exists in the manifest and
        /// refers to it. Except also drops duplicates within the source.
        /// </summary>
        private static void AddMissingPackages(Manifest manifest, IList<IRelease> sourceReleases, IList<IRelease> destinationReleases, IList<IFamily> families)
        {
            // Select missing packages
            foreach (var package in sourceReleases.Except(destinationReleases, new PackageEqualityComparer()))
            {
                // Don't add the 'container' package
                if (package.Family == null) continue;

                // Both the manifest and the caller's list receive the clone, so later passes in
                // Join can look it up by id.
                var clonedPackage = package.Clone();
                clonedPackage.RecorderOnly = true;
                manifest.AddRelease(clonedPackage);
                destinationReleases.Add(clonedPackage);

                // Update family also and add the new package reference
                var group = families.SingleOrDefault(pg => pg.Id == package.Family.Id);
                // A family the manifest lacks is cloned as RecorderOnly and appended to families,
                // so the Single lookup below finds it.
                if (group == null)
                {
                    var clonedGroup = (IFamily)package.Family.Clone();
                    clonedGroup.RecorderOnly = true;

                    manifest.AddFamily(clonedGroup);
                    families.Add(clonedGroup);
                }

                // Single throws if no family, or more than one, carries this id.
                group = families.Single(pg => pg.Id == package.Family.Id);

                // Check if version is already in environment manifest
                if (group.ReleaseRefs != null && group.ReleaseVersions != null)
                {
                    // Renames the clone when the family already counts it among its versions but
                    // does not yet refer to its id. Example: for version "2.0", with "2.0" and
                    // "2.0 (1)" both taken, the first free candidate is "2.0 (2)".
                    if (group.ReleaseVersions.Contains(clonedPackage) && !group.ReleaseRefs.ToList().Contains(clonedPackage.Id))
                    {
                        // Let's look for already-known versions of this package
                        for (var index = 1; index < short.MaxValue; index++)
                        {
                            var candidateVersion = $"{clonedPackage.Version} ({index})";
                            if (!group.ReleaseVersions.Any(r => r.Version == candidateVersion))
                            {
                                // The new version is also written back to the recorder's own
                                // release, so both sides carry the same renamed version.
                                clonedPackage.Version = candidateVersion;
                                package.Version = candidateVersion;
                                break;
                            }
                        }
                    }
                }

                // Registers the clone's id with the manifest-side family, which lists the release
                // from then on.
                if (package.Family != null)
                {
                    ((Family)group).AddPackageRef(clonedPackage.Id);
                }
            }
        }

        /// <summary>
        /// Matches by Id only. The destination list is not extended here, so each check runs
        /// against the platforms present before this pass began.
        /// </summary>
        private void AddMissingPlatforms(Manifest manifest, IList<IPlatform> sourcePlatforms, IList<IPlatform> destinationPlatforms)
        {
            foreach (var platform in sourcePlatforms)
            {
                if (!destinationPlatforms.Any(p => p.Id == platform.Id))
                {
                    // no platform is found in the manifest, let's add the platform
                    var clonedPlatform = platform.Clone();
                    clonedPlatform.RecorderOnly = true;
                    manifest.AddPlatform(clonedPlatform);
                }
            }
        }

        /// <summary>
        /// Adds missing categories as RecorderOnly, then merges into each matching manifest
        /// category any options that it lacks, comparing options by Id.
        /// </summary>
        private static void AddMissingCategories(Manifest manifest, IList<ICategory> sourceCategories, IList<ICategory> destinationCategories)
        {
            foreach (var category in sourceCategories)
            {
                ICategory clonedCategory;

                if (!destinationCategories.Any(c => c.Id == category.Id))
                {
                    clonedCategory = category.Clone();
                    ((Category)clonedCategory).RecorderOnly = true;

                    manifest.AddCategory(clonedCategory);
                    destinationCategories.Add(clonedCategory);
                }

                // Picks up either the category that was already present or the clone just
                // appended, so options always go to the manifest-side object.
                clonedCategory = destinationCategories.First(c => c.Id == category.Id);

                foreach (var option in category.Options)
                {
                    if (!clonedCategory.Options.Any(o => o.Id == option.Id))
                    {
                        var clonedOption = (Option)option.Clone();
                        clonedOption.RecorderOnly = true;
                        // Points the cloned option at the manifest-side category, so that it
                        // belongs to the merged tree rather than to the recorder's.
                        clonedOption.Category = clonedCategory;
                        ((Category)clonedCategory).Options.Add(clonedOption);
                    }
                }
            }
        }

        private static void AddMissingCompatibilities(IList<IRelease> sourceReleases, IList<IRelease> destinationReleases)
        {
            // well, we need to "update" the manifest with proper compatibility info
            AddMissing(sourceReleases, destinationReleases, r => r.Compatibilities, (r, c) => ((Release)r).AddCompatibility(c));
        }

        private static void AddMissingDependencies(IList<IRelease> sourceReleases, IList<IRelease> destinationReleases)
        {
            // same with dependencies
            AddMissing(sourceReleases, destinationReleases, r => r.Dependencies, (r, d) => ((Release)r).AddDependency(d));
        }

        private static void AddMissingRuntimeDependencies(IList<IRelease> sourceReleases, IList<IRelease> destinationReleases)
        {
            // and runtime dependencies
            AddMissing(sourceReleases, destinationReleases, r => r.RuntimeDependencies, (r, d) => ((Release)r).AddRuntimeDependency(d));
        }

        /// <summary>
        /// For each source release whose id appears in the destination, takes the ids that the
        /// selector yields on the source but not on the destination. Each missing id becomes its
        /// own RecorderOnly Dependency holding just that one id. Example: a recorder release with
        /// {A, B} and a manifest copy with {A} gets one new Dependency [B]. SingleOrDefault throws
        /// if two destination releases share an id.
        /// </summary>
        private static void AddMissing(IList<IRelease> sourceReleases, IList<IRelease> destinationReleases, Func<IRelease, IEnumerable<IDependency>> getGuids, Action<IRelease, Dependency> add)
        {
            foreach (var package in sourceReleases)
            {
                var manifestPackage = destinationReleases.SingleOrDefault(p => p.Id == package.Id);
                if (manifestPackage != null)
                {
                    foreach (var delta in getGuids(package).AsGuids().Except(getGuids(manifestPackage).AsGuids()))
                    {
                        var dependency = new Dependency
                        {
                            PackageRefs = new List<Guid> { delta },
                            RecorderOnly = true
                        };
                        add(manifestPackage, dependency);
                    }
                }
            }
        }

        /// <summary>
        /// Works only on Dependencies, not on runtime dependencies or compatibilities. Example: a
        /// dependency with refs [X, Y], where Y is not in the set, keeps [X]; a dependency with
        /// only [Y] is emptied and then removed.
        /// </summary>
        private void CleanUpDependencies(IMugenSet<IRelease> packages)
        {
            foreach (var package in packages)
            {
                foreach (var dependency in package.Dependencies)
                {
                    dependency.PackageRefs.RemoveAll(pid => !packages.ContainsKey(pid));
                }
                package.Dependencies.RemoveAll(d => d.PackageRefs.Count == 0);
            }
        }

        /// <summary>
        /// Resets families only when the base removal succeeded and some family had the removed
        /// environment as its current one; in that case every family is reset, not only the
        /// affected ones.
        /// </summary>
        public override bool RemoveEnvironment(Guid key)
        {
            if (!base.RemoveEnvironment(key))
                return false;

            if (Families.Any(f => ((Family)f).CurrentEnvironment != null && ((Family)f).CurrentEnvironment.Id == key))
                Families.ForEach(f => f.Reset(true));

            return true;
        }

        /// <summary>
        /// If the manifest holds an environment with the same id, that instance replaces the
        /// argument, so families share the manifest's own object. The order matters: families get
        /// the environment, then Reset, then locale, and only after that is the selection read and
        /// the compatibility filter run.
        /// </summary>
        public void SetEnvironment(IEnvironmentInfo environment)
        {
            // set environment for all strategies
            if (Environments.ContainsKey(environment.Id))
                environment = Environments[environment.Id];

            foreach (var family in Families)
                ((Family)family).CurrentEnvironment = environment;

            foreach (var family in Families)
                family.Reset(true);

            foreach (var family in Families)
                ((Family)family).SetUnityLocale();

            SetSelectedReleases();
            SetSdkCompatibility(environment.SdkIds, environment.PlatformIds);
        }

        /// <summary>
        /// Families with no selected release are skipped; a family set to roll back contributes its
        /// RollbackRelease instead of its selected one.
        /// </summary>
        public void SetSelectedReleases()
        {
            SelectedReleases.Clear();

            // Initialize the selected releases into this session
            foreach (var family in Families)
                if (family.ReleaseSelected != null)
                    SelectedReleases.Add(family.Action == InstallerAction.Rollback ? family.RollbackRelease : family.ReleaseSelected);
        }

        /// <summary>
        /// First updates each family's SDK and platform compatibility and filters its packages. The
        /// second pass then filters environment-sensitive packages against the session selection.
        /// </summary>
        public void SetSdkCompatibility(IEnumerable<Guid> sdkIds, IEnumerable<Guid> platformIds)
        {
            foreach (var family in Families)
            {
                ((Family)family).SetEnvironmentCompatibilities(sdkIds, platformIds);
                ((Family)family).FilterCompatiblePackagesEx();
            }

            // This is the same set object, not a copy, so it reflects the latest
            // SetSelectedReleases call.
            var sessionPackages = SelectedReleases;
            // OrderBy on a bool puts false before true, so non-add-on families are filtered before
            // add-ons.
            foreach (var family in Families.OrderBy(f => f.IsAddOn()))
            {
                ((Family)family).FilterEnvironmentSensitivePackages(sessionPackages);
            }
        }

        #endregion Public Methods
    }
}
