/*
 * Manifest is the installer's model: it holds the release, family, platform, category, region,
 * bundle, product and environment sets it inherits from MugenContextBase. Clone copies these sets
 * item by item into a new manifest, and each Add call re-points the copied items at that new
 * manifest. Join builds on that copy, merging in the recorder's content marked as recorder-only.
 * SetEnvironment then drives the per-environment state in a fixed order: reset the families, set
 * their locale, rebuild SelectedReleases and apply SDK compatibility filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.NDI.App.Utilities;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.UI;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen
{
  public class Manifest : MugenContextBase, IManifest
  {
    /// <summary>
    /// Maps a locale code to the display name of that language; the key uses an underscore
    /// separator, as in "en_US".
    /// </summary>
    public static readonly Dictionary<string, string> Locales = new Dictionary<string, string>
    {
      { "en_US", "English" },
      { "ja_JP", "Japanese (日本語)" }
    };
    
    /// <summary>
    /// Holds a reference to Liferay's dictionary rather than a copy, so both names read the same
    /// entries.
    /// </summary>
    public static readonly Dictionary<string, string> ISOToLiferayLocales = Liferay.ISOToLiferayLocales;
    
    /// <summary>
    /// Lists the accepted schema versions, 7 through 12 inclusive.
    /// </summary>
    public static readonly int[] SupportedSchemaVersions = { 7, 8, 9, 10, 11, 12 };

    /// <summary>
    /// One shared instance with empty sets; because it is static, anything added to it is seen by
    /// every user of Empty.
    /// </summary>
    public static readonly IManifest Empty = new Manifest();

    public int SchemaVersion { get; set; }

    public string Name { get; set; }

    public string BaseUrl { get; set; }

    public string UpdateUrl { get; set; }

    public bool ClientUpdateRequired { get; set; }

    public virtual string TelemetrySettings { get; set; }

    public virtual string TelemetrySettingsIV { get; set; }

    public virtual string Tag { get; set; }

    /// <summary>
    /// Divides by 1024 while the quotient still rounds to at least 1, so a value is promoted once
    /// it reaches half of the next unit. For example, 600 gives 0.586, which rounds to 1, so the
    /// result is "0.6" plus the kilo suffix. 512 gives exactly 0.5, which Math.Round rounds to even
    /// 0, so the result stays "512.0" bytes. ulong.MaxValue is about 16 of the exa unit, so the
    /// index stays within the nine suffixes.
    /// </summary>
    public static string sizeConverter(ulong value)
    {
      string[] SizeSuffix = { Localization.InstallerModel_UnitsBytes, Localization.InstallerModel_UnitsKilo, Localization.InstallerModel_UnitsMega, Localization.InstallerModel_UnitsGiga,
        Localization.InstallerModel_UnitsTera, Localization.InstallerModel_UnitsPeta, Localization.InstallerModel_UnitsExa, Localization.InstallerModel_UnitsZetta, Localization.InstallerModel_UnitsYotta };
      int i = 0;
      decimal dValue = (decimal)value;

      while (Math.Round(dValue / 1024) >= 1)
      {
        dValue = dValue / 1024;
        i++;
      }
      
      return string.Format(@"{0:n1} {1}", dValue, SizeSuffix[i]);
    }

    public IManifest Clone()
    {
      // Only these scalar properties are copied; Name, TelemetrySettings and TelemetrySettingsIV
      // keep their defaults on the clone.
      var manifest = new Manifest {
        BaseUrl = BaseUrl,
        UpdateUrl = UpdateUrl,
        ClientUpdateRequired = ClientUpdateRequired,
        SchemaVersion = SchemaVersion,
        Tag = Tag
      }; 

      // Each Add call sets the clone's Context or Manifest back-reference to the new manifest, so
      // the copies do not point at the source.
      foreach (IRelease release in Releases)
      {
        IRelease currentClone = release.Clone();
        manifest.AddRelease(currentClone);
      }

      foreach (IFamily family in Families)
      {
        IFamily currentClone = family.Clone();
        manifest.AddFamily(currentClone);
      }

      foreach (IPlatform platform in Platforms)
      {
        IPlatform currentClone = platform.Clone();
        manifest.AddPlatform(currentClone);
      }

      foreach (ICategory category in Categories)
      {
        Category currentClone = category.Clone() as Category;
        manifest.AddCategory(currentClone);
      }

      foreach (IRegion region in Regions)
      {
        Region currentClone = ((Region) region).Clone();
        manifest.AddRegion(currentClone);
      }

      foreach (IBundle bundle in Bundles)
      {
        IBundle currentClone = ((Bundle) bundle).Clone();
        manifest.AddBundle(currentClone);
      }

      foreach (IProduct product in Products)
      {
        IProduct currentClone = ((Product) product).Clone();
        manifest.AddProduct(currentClone);
      }

      foreach (IEnvironmentInfo environment in Environments)
      {
        // Environments are cloned with a null argument and then attached to the new manifest
        // through AddEnvironment.
        IEnvironmentInfo currentClone = ((EnvironmentInfo) environment).Clone(null);
        manifest.AddEnvironment(currentClone);
      }

      return manifest;
    }

    /// <summary>
    ///   Joins a new manifest into the current one creating a joint release tree.
    /// </summary>
    /// <param name="recorder">The new manifest to join</param>
    /// <returns>The joint manifest</returns>
    public virtual IManifest Join(IRecorder recorder)
    {
      // Work happens on a clone, so the current manifest is left unchanged apart from version
      // renames that AddMissingPackages writes back to recorder releases.
      var newManifest = (Manifest) Clone();

      // These list snapshots are grown by the AddMissing helpers as clones are added, so later
      // steps see the merged content; for example, AddMissingCompatibilities matches against
      // releases added by AddMissingPackages.
      List<IRelease> releases = newManifest.Releases.ToList();
      List<IFamily> packageGroups = newManifest.Families.ToList();   
      List<IPlatform> platforms = newManifest.Platforms.ToList();
      List<ICategory> categories = newManifest.Categories.ToList();

      AddMissingPackages(newManifest, recorder.Releases.ToList(), releases, packageGroups);
      AddMissingCompatibilities(newManifest, recorder.Releases.ToList(), releases);
      AddMissingPlatforms(newManifest, recorder.Platforms.ToList(), platforms);
      AddMissingCategories(newManifest, recorder.Categories.ToList(), categories);
      AddMissingEnvironments(newManifest, recorder);

      // Runs after all merges, so dependency references to recorder-only packages survive; only
      // references to ids absent from the merged set are dropped.
      CleanUpDependencies(newManifest.Releases);
      // The Add calls clear _initialized, so Initialize has to run after the merges.
      newManifest.Initialize();

      // Setup the family recorders
      newManifest.Families.ForEach(f => ((Family) f).Recorder = recorder);

      // Copies the MasterableContained flag from recorder releases onto the same id in the joined
      // manifest, adding to the flags already set there.
      foreach (IRelease release in recorder.Releases.Where(r => r.Attributes.HasFlag(ReleaseAttributes.MasterableContained)))
      {
        ((Release) newManifest.Releases[release.Id]).Attributes |= ReleaseAttributes.MasterableContained;
      }

      //resetting differences
      foreach (IFamily family in newManifest.Families)
      {
        family.Reset(true);
      }
      
      return newManifest;
    }

    private static void AddMissingEnvironments(Manifest manifest, IRecorder recorder)
    {
      foreach (var recorderEnv in recorder.Environments)
      {
        IEnvironmentInfo newEnv = recorderEnv.Clone(null);
        manifest.AddEnvironment(newEnv);
      }
    }

    /// <summary>
    /// Source releases that the comparer does not match to any destination release are cloned as
    /// recorder-only and added. Releases with no family are skipped. A missing family is cloned as
    /// recorder-only, so the Single lookup that follows finds exactly one. If the family already
    /// lists an equal release under a different id, the version gets a numeric suffix: "2.1"
    /// becomes "2.1 (1)", or "2.1 (2)" if that is taken. The source release is given the same
    /// version. If no free suffix is found below 32767, the base version is kept.
    /// </summary>
    private static void AddMissingPackages(Manifest manifest, IList<IRelease> sourceReleases,
      IList<IRelease> destinationReleases, IList<IFamily> families)
    {
      IEnumerable<IRelease> newPackages = sourceReleases.Except(destinationReleases, new PackageEqualityComparer());
      foreach (IRelease package in newPackages)
      {
        if (package.Family == null)
        {
          continue;
        }

        // Clone and make this available only to the recorder
        IRelease clone = package.Clone();
        clone.RecorderOnly = true;

        manifest.AddRelease(clone);
        destinationReleases.Add(clone);

        IFamily family = families.SingleOrDefault(pg => pg.Id == package.Family.Id);

        if (family == null)
        {
          IFamily clonedFamily = package.Family.Clone();
          clonedFamily.RecorderOnly = true;

          manifest.AddFamily(clonedFamily);
          families.Add(clonedFamily);
        }

        family = families.Single(pg => pg.Id == package.Family.Id);

        if (family.ReleaseRefs != null && family.ReleaseVersions != null && family.ReleaseVersions.Contains(clone)
          && !family.ReleaseRefs.ToList().Contains(clone.Id))
        {
          string baseVersion = clone.Version;
          for (int i = 1; i < Int16.MaxValue; ++i)
          {
            string uniqueVersion = $"{baseVersion} ({i})";

            clone.Version = uniqueVersion;
            if (!family.ReleaseVersions.Any(r => r.Version == uniqueVersion))
            {
              package.Version = uniqueVersion;
              break;
            }

            clone.Version = baseVersion;
          }
        }

        ((Family)family).AddPackageRef(clone.Id);
      }
    }

    /// <summary>
    /// Adds a recorder-only clone of each source platform whose id is not in the destination. The
    /// destination list is not extended, and AddPlatform assigns by id, so a repeated source id
    /// replaces the earlier clone.
    /// </summary>
    private void AddMissingPlatforms(Manifest manifest, IList<IPlatform> sourcePlatforms, IList<IPlatform> destinationPlatforms)
    {
      foreach (IPlatform platform in sourcePlatforms)
      {
        if (destinationPlatforms.All(p => p.Id != platform.Id))
        {
          IPlatform cloned = platform.Clone();

          cloned.RecorderOnly = true;
          manifest.AddPlatform(cloned);
        }
      }
    }

    /// <summary>
    /// Adds each missing category as a recorder-only clone and appends it to the destination list,
    /// so the First lookup always succeeds. It then merges the options by id, attaching each
    /// recorder-only option clone to the destination category.
    /// </summary>
    private static void AddMissingCategories(Manifest manifest, IList<ICategory> sourceCategories, IList<ICategory> destinationCategories)
    {
      foreach (ICategory category in sourceCategories)
      {
        if (destinationCategories.All(c => c.Id != category.Id))
        {
          ICategory cloned = category.Clone();

          ((Category) cloned).RecorderOnly = true;
          manifest.AddCategory(cloned);
          destinationCategories.Add(cloned);
        }

        ICategory destinationCategory = destinationCategories.First(c => c.Id == category.Id);
        foreach (IOption option in category.Options)
        {
          if (destinationCategory.Options.All(o => o.Id != option.Id))
          {
            IOption cloned = option.Clone();

            ((Option) cloned).RecorderOnly = true;
            ((Option) cloned).Category = destinationCategory;
            ((Category)destinationCategory).Options.Add(cloned);
          }
        }
      }
    }

    /// <summary>
    /// For releases present on both sides by id, each compatibility GUID the source has and the
    /// destination lacks becomes a new recorder-only Dependency holding that single package ref.
    /// SingleOrDefault throws if two destination releases share an id.
    /// </summary>
    private static void AddMissingCompatibilities(Manifest manifest, IList<IRelease> sourceReleases,
      IList<IRelease> destinationReleases)
    {
      foreach (IRelease package in sourceReleases)
      {
        IRelease destinationPackage = destinationReleases.SingleOrDefault(p => p.Id == package.Id);

        if (destinationPackage == null)
        {
          continue;
        }

        foreach (Guid compatibilityGuid in package.CompatibilityGuidList.Except(destinationPackage.CompatibilityGuidList))
        {
          var dependency = new Dependency {
            PackageRefs = new List<Guid> { compatibilityGuid },
            RecorderOnly = true
          };
          ((Release) destinationPackage).AddCompatibility(dependency);
        }
      }
    }

    /// <summary>
    /// Example: a dependency with refs {A, B} where only A is in the set keeps {A}; if neither is
    /// present, the dependency is removed.
    /// </summary>
    private void CleanUpDependencies(IMugenSet<IRelease> packages)
    {
      foreach (IRelease release in packages)
      {
        foreach (IDependency dependency in release.Dependencies)
        {
          dependency.PackageRefs.RemoveAll(pid => !packages.ContainsKey(pid));
        }

        release.Dependencies.RemoveAll(d => d.PackageRefs.Count == 0);
      }
    }

    public override bool RemoveEnvironment(Guid key)
    {
      if (!base.RemoveEnvironment(key))
      {
        return false;
      }

      // Resets every family if any family's current environment was the removed one, so no family
      // is left pointing at it.
      if (Families.Any(f => ((Family) f).CurrentEnvironment != null && ((Family) f).CurrentEnvironment.Id == key))
      {
        Families.ForEach(f => f.Reset(true));
      }

      return true;
    }

    public void SetEnvironment(IEnvironmentInfo environment)
    {
      // When the manifest already holds an environment with this id, that stored instance is used
      // instead of the argument.
      if (Environments.ContainsKey(environment.Id))
      {
        environment = Environments[environment.Id];
      }

      foreach (var family in Families)
      {
        ((Family) family).CurrentEnvironment = environment;
      }

      foreach (IFamily family in Families)
      {
        family.Reset(true);
      }

      foreach (IFamily family in Families)
      {
        ((Family) family).SetUnityLocale();
      }
      
      // Must come after the resets, because SetSdkCompatibility filters against the
      // SelectedReleases this rebuilds.
      this.SetSelectedReleases();
      this.SetSdkCompatibility(environment.SdkIds);
    }

    /// <summary>
    /// Set the selected releases
    /// </summary>
    public void SetSelectedReleases()
    {
      // Rebuilt from scratch; a family in Rollback contributes its rollback release rather than
      // its selection, and the HashSet collapses duplicates.
      SelectedReleases.Clear();
      foreach (IFamily family in Families)
      {
        if (family.ReleaseSelected != null)
        {
          SelectedReleases.Add(family.Action == InstallerAction.Rollback ? family.RollbackRelease : family.ReleaseSelected);
        }
      }
    }
    
    /// <summary>
    /// Set the compatibility for this environment
    /// </summary>
    /// <param name="sdkIds">Sdk Ids that should be compatible</param>
    public void SetSdkCompatibility(IEnumerable<Guid> sdkIds)
    {
      foreach (var family in Families)
      {
        ((Family)family).SetEnvironmentCompatibilities(sdkIds);
        ((Family) family).FilterCompatiblePackagesEx();
      }

      // This is the live set itself, not a copy.
      var selectedReleases = SelectedReleases;

      // OrderBy on a bool puts false first, so families that are not add-ons are filtered before
      // add-on families.
      foreach (var family in Families.OrderBy(f => f.IsAddOn()))
      {
        ((Family) family).FilterEnvironmentSensitivePackages(selectedReleases);
      }
    }

    /// <summary>
    /// A get-only property: the same set instance is kept for the manifest's lifetime and is only
    /// cleared and refilled.
    /// </summary>
    public ISet<IRelease> SelectedReleases { get; } = new HashSet<IRelease>();
  }
}
