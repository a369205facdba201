using Cyletec.Zarf.v1;
using System;
using System.Collections.Generic;
using System.IO;
#region Using Statements
using Cyletec.MegaZarf.v1;
using Cyletec.Zarf;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities.Extensions;
#endregion
namespace Cyletec.Mugen
{
  /// <summary>
  ///   Container to help with single zarf vs Mega-zarf installs
  /// </summary>
  internal class PackageZarfInstallationContainer
  {
    /// <summary>
    /// The zarf being installed today by the PlatformInstallAction
    /// </summary>
    public Zarf.v1.Zarf TargetZarf { get; private set; }

    /// <summary>
    /// The location <see cref="ZarfContentFolderId"/> to the space on disk that the given <see cref="Zarf.v1.Zarf"/> has been extracted to."/>
    /// </summary>
    public IDictionary<ZarfContentFolderId, string> TargetZarfLocations { get; private set; }

    /// <summary>
    ///   backing field for <see cref="CurrentTargetZarfIndex"/>
    /// </summary>
    private int currentIdx = -1;


    /// <summary>
    /// Ensures a <see cref="PackageZarfInstallationContainer"/> to ensure that <see cref="Zarf"/> or <see cref="MegaZarfContainer.Zarfs"/> are set
    /// </summary>
    private PackageZarfInstallationContainer()
    { }

    /// <summary>
    ///   Get the current <see cref="Zarf"/> being installed/uninstalled relative to this nest
    /// </summary>
    public int CurrentTargetZarfIndex
    {
      // Stays at -1 until a valid index has been set, or after an invalid or empty set.
      get { return currentIdx; }
    }

    /// <summary>
    /// A <see cref="PackageZarfInstallationContainer"/> to help handle mega-zarf an equivalent zarf 
    /// </summary>
    /// <param name="zarfContainer">The full <see cref="ZarfContainer"/> used to set the <see cref="ZarfContainer"/> property</param>
    /// <param name="package">The  NDI <see cref="IRelease"/> object representting the package to create this container for</param>
    public PackageZarfInstallationContainer(ZarfContainer zarfContainer, IRelease package)
    {
      // Package is not checked for null, but FullEnvironmentName and GetFoldersInstalledByPackage
      // read from it.
      if (zarfContainer == null)
        throw new ArgumentNullException("zarfContainer");

      // Set the zarf or zarfs
      this.ZarfContainer = zarfContainer;

      // set the package associated with this container
      this.Package = package;
    }
    /// <summary>
    ///   Set the <see cref="TargetZarf" /> and <see cref="TargetZarfLocations" /> to a specific zarf from <see cref="AllZarfs" /> by index number
    /// </summary>
    /// <param name="indexFromAllZarfs">Zero or greater </param>
    public void SetTargetZarfByIndex(int indexFromAllZarfs)
    {
      // An empty or missing zarf list resets only the index; TargetZarf and TargetZarfLocations
      // keep whatever they held before.
      if (this.AllZarfs == null || this.AllZarfs.Count == 0)
      {
        this.currentIdx = -1;
        return;
      }

      SetIndex(indexFromAllZarfs);
    }

    /// <summary>
    /// Sets the <see cref="TargetZarf"/> and <see cref="TargetZarfLocations"/> properties
    /// </summary>
    /// <param name="indexFromAllZarfs">The index from <see cref="AllZarfs"/> to set the <see cref="TargetZarf"/> to</param>
    private void SetIndex(int indexFromAllZarfs)
    {
      // Any index outside 0..Count-1 clears the index, TargetZarf and TargetZarfLocations
      // together, so callers can test CurrentTargetZarfIndex for -1 instead of catching an
      // exception.
      if (indexFromAllZarfs < 0 || indexFromAllZarfs > AllZarfs.Count - 1)
      {
        this.currentIdx = -1;
        this.TargetZarf = null;
        this.TargetZarfLocations = null;
        return;
      }

      this.currentIdx = indexFromAllZarfs;
      this.TargetZarf = AllZarfs[indexFromAllZarfs];

      // A zarf that has not been extracted yet still becomes the target, but without locations.
      if (!AllZarfs[indexFromAllZarfs].HasBeenExtracted)
      {
        this.TargetZarfLocations = null;
        return;
      }
      this.TargetZarfLocations = AllZarfs[indexFromAllZarfs].ExtractionInfo.Locations;
    }

    /// <summary>
    ///   Gets the count of zarfs in the container
    /// </summary>
    public int ZarfCount
    {
      get
      {
        if (AllZarfs == null)
          return 0;

        return AllZarfs.Count;
      }
    }

    /// <summary>
    ///   gets the percentage of the install task allocated to each zarf in <see cref="AllZarfs" />
    /// </summary>
    public int PercentagePerZarf
    {
      get
      {
        // With no zarfs the share is 1, not 0, so anything that scales progress by this value
        // still moves.
        if (ZarfCount <= 0)
          return 1;

        // Integer division, so the shares can fall short of 100: with 3 zarfs each gets 33 and the
        // total is 99; with more than 100 zarfs each share is 0.
        return 100 / ZarfCount;
      }
    }

    /// <summary>
    /// The full fully qualified environment name
    /// </summary>
    /// <remarks>
    /// This will be the result of <see cref="IRelease.InstallDirectory"/> {$tokenized<see cref="NDIEntryAssemblyLocation"/>} 
    /// </remarks>
    public string FullEnvironmentName
    {
      get
      {
        // if it's the NDI we need to resolve the token and use the running location
        string exectableExe;
        // NDI components, and any package when no TrackingManager is set, resolve the install
        // directory token against the running assembly's location. Otherwise TrackingManager
        // supplies the name. Package must not be null here, and a null Family always takes the
        // TrackingManager branch, so TrackingManager must then be set.
        if (Package.Family != null && ((FamilyExtensions.IsNDIComponent(this.Package.Family))  || (this.TrackingManager == null) ))
        {
          exectableExe = Utils.TokenReplacement(Package.InstallDirectory, Utils.NDIInstallDirToken, Utils.NDIEntryAssemblyLocation);
        }
        else
        {
          // Othrwise we use the established environment
          exectableExe = TrackingManager.FullEnvironmentName;
        }

        return exectableExe;
      }
    }

    /// <summary>
    ///   Deletes the given <see cref="Zarf"/>'s extracted, file system temporary files for only the zarfs in this container
    /// </summary>
    public void DeleteExtractedFiles()
    {
      if (ZarfContainer == null)
        return;

      foreach (Zarf.v1.Zarf z in ZarfContainer.Zarfs)
      {
        // Zarfs without extraction info are skipped, so calling this more than once only
        // re-attempts deletion of folders that were extracted.
        if (!z.HasBeenExtracted)
          continue;

        ExtractionInfo ei = z.ExtractionInfo;

        if (ei == null)
          continue;

        string zarfCacheFolder = Path.Combine(Utils.NDIApplicationDataFolder, "zarf");
        // Extracted folders under the shared zarf cache in the application data folder are left in
        // place; only extraction folders outside that cache are deleted. The check is a plain,
        // case-sensitive string prefix match.
        if (!ei.ExtractionFolder.StartsWith(zarfCacheFolder))
          Utils.SafeDirectoryDelete(ei.ExtractionFolder);
      }
    }

    /// <summary>
    ///   Goes through a <see cref="Zarf"/>'s <see cref="NdiRollback"/> file to collect folders that this zarf installed
    ///   to the hardrive.
    /// </summary>
    public List<string> GetFoldersInstalledByPackage()
    {
      List<string> installFolders = new List<string>();

      // Handle special case for a Mega Zarf install
      if (IsMegaZarfContainer || AllZarfs == null)
      {
          installFolders.Add(GetRootedDir(Package.InstallDirectory));

          return installFolders;
      }

      // Get the folder from the file
      foreach (Zarf.v1.Zarf zarf in AllZarfs)
      {
          // Directories are deduplicated within one zarf only; the same folder can still appear
          // once per zarf in the returned list.
          HashSet<string> uniqueDirs = new HashSet<string>();

          // NdiRollbackJson must not be null for any zarf reaching this loop; only its individual
          // lists are null-checked.
          if (zarf.NdiRollbackJson.SigModified != null)
          {
              zarf.NdiRollbackJson.SigModified.ForEach(f =>
              {
                  // FullEnvironmentName is re-evaluated for every file; paths that resolve to null
                  // or empty are skipped.
                  string fullFile = ReleaseFileTracking.GetTrackedFullFilePath(FullEnvironmentName, this.Package, f);

                  if (!string.IsNullOrEmpty(fullFile))
                  {
                      uniqueDirs.Add(Path.GetDirectoryName(fullFile));
                  }
              });
          }

          if (zarf.NdiRollbackJson.SigUnchanged != null)
          {
              zarf.NdiRollbackJson.SigUnchanged.ForEach(f =>
              {
                  // SigUnchanged entries are objects, so their Filename is used; the other two
                  // lists hold the paths directly.
                  string fullFile = ReleaseFileTracking.GetTrackedFullFilePath(FullEnvironmentName, Package, f.Filename);

                  if (!string.IsNullOrEmpty(fullFile))
                  {
                      uniqueDirs.Add(Path.GetDirectoryName(fullFile));
                  }
              });
          }

          if (zarf.NdiRollbackJson.FilesNotTracked != null)
          {
              zarf.NdiRollbackJson.FilesNotTracked.ForEach(f =>
              {
                  string fullFile = ReleaseFileTracking.GetTrackedFullFilePath(FullEnvironmentName, this.Package, f);

                  if (!string.IsNullOrEmpty(fullFile))
                  {
                      uniqueDirs.Add(Path.GetDirectoryName(fullFile));
                  }
              });
          }

          installFolders.AddRange(uniqueDirs);
      }

      return installFolders;
    }

    private string GetRootedDir(string dir)
    {
      // Relative install directories are taken as relative to FullEnvironmentName; rooted paths
      // pass through unchanged.
      if (!Path.IsPathRooted(dir))
      {
        dir = Path.Combine(this.FullEnvironmentName, dir);
      }

      return dir;
    }

    /// <summary>
    ///   gets and sets the <see cref="Zarf.v1.ZarfContainer" /> that describes all the
    ///   <see cref="Zarf" />s in a Mega Zarf <see cref="MegaZarfContainer" /> or individual Zarf
    ///   <see cref="Zarf" />
    /// </summary>
    public ZarfContainer ZarfContainer { get; set; }

    /// <summary>
    /// The package related to these Zarfs
    /// </summary>
    public IRelease Package { get; set; }
    /// <summary>
    ///   Determines if this is a <see cref="MegaZarfContainer" /> or just a <see cref="Zarf" />
    /// </summary>
    public bool IsMegaZarfContainer
    {
      get
      {
        if (ZarfContainer == null)
          return false;

        // Only the concrete MegaZarfContainer type counts; MegaZarfInstructions and
        // MegaZarfManifest return null for every other container.
        if (!(ZarfContainer is MegaZarfContainer))
          return false;

        return true;
      }
    }

    /// <summary>
    ///   Gets the <see cref="MegaZarfInstructions" /> in the <see cref="MegaZarfContainer" />
    ///   or NULL if the <see cref="PackageZarfInstallationContainer" /> is not a
    ///   <see cref="MegaZarfContainer" />
    /// </summary>
    public MegaZarfInstructions MegaZarfInstructions
    {
      get
      {
        if (IsMegaZarfContainer)
          return ((MegaZarfContainer)ZarfContainer).Instructions;

        return null;
      }
    }

    /// <summary>
    ///   Gets the manifest, which is the
    ///   root-level file for a <see cref="MegaZarfContainer" /> or NULL if the
    ///   <see cref="PackageZarfInstallationContainer" /> is not a <see cref="MegaZarfContainer" />
    /// </summary>
    public string MegaZarfManifest
    {
      get
      {
        if (IsMegaZarfContainer)
          return ((MegaZarfContainer)ZarfContainer).Manifest;

        return null;
      }
    }

    /// <summary>
    ///   Gets all <see cref="Zarf" />s in the
    ///   <see cref="ZarfContainer" />
    /// </summary>
    public IList<Zarf.v1.Zarf> AllZarfs
    {
      get
      {
        if (ZarfContainer == null)
          return null;

        return ZarfContainer.Zarfs;
      }
    }

    /// <summary>
    /// The temporary folder the task used for overall system IO or NULL
    /// </summary>
    public string TaskTempFolder { get; set; }

    /// <summary>
    /// The tracking manager for this release
    /// </summary>
    public IEnvironmentTrackingManager TrackingManager { get; set; }
  }
}
