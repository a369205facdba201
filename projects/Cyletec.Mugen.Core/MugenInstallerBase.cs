namespace Cyletec.Mugen
{
    using Cyletec.NDI.Common;
    using Cyletec.NDI.Common.Models;
    using Cyletec.Zarf.v1;
    using Cyletec.NDI.Utilities;
    using Cyletec.NDI.Utilities.Extensions;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Base implementation for the mugen installation
    /// process. Will handle all major flows of states
    /// for installing/extracting and verifying installation
    /// of a given Mugen Release.
    /// </summary>
    public abstract class MugenInstallerBase : IInstaller
    {
        /// <summary>
        /// Room added to a temp path for the generated folder, used when estimating maximum path
        /// length.
        /// </summary>
        public static readonly int TEMP_FOLDER_ADDITIONAL_LENGTH = 11;

        /// <summary>
        /// Counts live installers across all instances; the shared cache is cleared when the last
        /// one is finalized.
        /// </summary>
        private static volatile int refCounter = 0;
        private Guid installerContext;
        private string _EnvironmentFullPath;

        /// <summary>
        /// Gets the full length the release install will be for a file path.
        /// </summary>
        /// <param name="path">The path prefix (usually the length of the destination path).</param>
        /// <param name="release">Release being installed.</param>
        /// <returns>The expected full length of it would be in the future</returns>
        public abstract int GetInstallationMaxPathLen(string path, IRelease release);

        /// <summary>
        /// Initialize all data for the environment.
        /// </summary>
        /// <param name="configuration">The configuration for the import of an environment.</param>
        /// <param name="progress">The progress reporter.</param>
        public abstract void LoadEnvironmentMetadata(FileEnvironmentImportConfiguration configuration, IProgress<int, string> progress);

        /// <summary>
        /// Export the existing environment to a file for backup or to move to another
        /// flat directory for processing.
        /// </summary>
        /// <param name="configuration">The configuration for the export of an environment.</param>
        /// <param name="progress">The progress reporter.</param>
        public abstract void ExportEnvironment(FileEnvironmentExportConfiguration configuration, IProgress<int, string> progress);

        /// <summary>
        /// Import everything from the environment location.
        /// </summary>
        /// <param name="configuration">The configuration for the import of environment.</param>
        /// <param name="progress">The progress reporter.</param>
        public abstract void ImportEnvironment(FileEnvironmentImportConfiguration configuration, IProgress<int, string> progress);

        /// <summary>
        /// Search the installation area for any files not deployed or modified through a st.
        /// </summary>
        /// <param name="release">The release to search for modified files</param>
        /// <returns>List of user modified files for the specific release if those exist</returns>
        public abstract Task<List<string>> SearchUserModifiedFilesAsync(IRelease release);

        /// <summary>
        /// Gets the pre install release instructions.
        /// </summary>
        /// <param name="release"></param>
        /// <returns>List of pre-install instructions to display to the user.</returns>
        public abstract Task<List<string>> GetPreInstallReleaseInstructionsAsync(IRelease release);

        /// <summary>
        /// Gets the post install release instructions.
        /// </summary>
        /// <param name="release"></param>
        /// <returns>List of post-install instructions to display to the user.</returns>
        public abstract Task<List<string>> GetPostInstallReleaseInstructionsAsync(IRelease release);


        /// <summary>
        /// Perform the pre-install step of a package.
        /// </summary>
        /// <remarks>
        /// This method also serves as a validation as an exception occurs if a package cannot be installed.
        /// </remarks>
        /// <param name="release">Release containing the pre-install descriptor.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task that represents the Execution of the installation context and if it may proceed installation.</returns>
        public abstract Task PreInstallAsync(IRelease release, CancellationToken cancellationToken);

        /// <summary>
        /// Gets or sets if long term `environment specific caching` should not be used.
        /// </summary>
        public bool DisableLongTermCaching { get; set; }

        /// <summary>
        /// Performs the pre-uninstall guards on the environment having any local non-deployed modified files
        /// that will cause conflict with announced specification by release to identify files to be removed
        /// or possible placed over due to package overwrites.
        /// </summary>
        /// <param name="release">Release containing the pre-uninstall descriptor.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task that represents the execution of the pre-uninstalling context or a faulted task indicating that the task to uninstall cannot proceed</returns>
        public abstract Task PreUninstallAsync(IRelease release, CancellationToken cancellationToken);

        /// <summary>
        /// Perform the post-install step of a package.
        /// </summary>
        /// <param name="release">The release to be installed.</param>
        /// <param name="cancellationToken">The Cancellation Token used for canceling mid-post-installation.</param>
        /// <returns>Task that represents the execution of the post-installation context which may include for legacy models recording of information about installation, or environment metadata.</returns>
        public abstract Task PostInstallAsync(IRelease release, CancellationToken cancellationToken);

        /// <summary>
        /// Perform the installation of a package SourceLocation.
        /// </summary>
        /// <remarks>
        /// By the time this method is called then the PreInstall() method has been called and finished.
        /// </remarks>
        /// <param name="release">The release of the package to be installed.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public abstract Task InstallAsync(IRelease release, CancellationToken cancellationToken);

        /// <summary>
        /// Perform the uninstall of a package REmoveFile.
        /// </summary>
        /// <param name="release">The description of the package to uninstall.</param>
        /// <param name="mode">The mode uses to perform the uninstallation</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public abstract Task UninstallAsync(IRelease release, UninstallationMode mode, CancellationToken cancellationToken);

        /// <summary>
        /// This will cleanup the dangling references to temporary files that causes environment delete failures
        /// specifically when:
        ///     - The Extracted Zarf data has lingering file mappings that should be deleted.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="progress">The progress reporter, can be <c>null</c>.</param>
        public abstract Task DeleteInstallRootAsync(string folder, CancellationToken cancellationToken, IProgress<int, string> progress);

        /// <summary>
        /// Base constructor for an IInstaller instance
        /// </summary>
        public MugenInstallerBase()
        {
            // The increment is atomic, so concurrent construction cannot miscount.
            Interlocked.Increment(ref refCounter);
            installerContext = Guid.NewGuid();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~MugenInstallerBase()
        {
            // Runs on the finalizer thread, so cache cleanup happens whenever the garbage
            // collector finalizes the last instance.
            if (Interlocked.Decrement(ref refCounter) <= 0)
            {
                // Expire any system cache in library home.
                this.internalCache.CleanUp();
            }
        }

        /// <summary>
        /// Gets or sets the full path of the Mugen Environment the packages are extracted to.
        /// </summary>
        /// <value>
        /// The full path of the Mugen Environment.
        /// </value>
        public string EnvironmentFullPath
        {
            get
            {
                return _EnvironmentFullPath;
            }

            set
            {
                // Setting the environment path also resets InstallRoot, so any InstallRoot set
                // earlier is overwritten.
                _EnvironmentFullPath = value;
                EnvironmentName = Path.GetFileName(_EnvironmentFullPath);
                InstallRoot = _EnvironmentFullPath;
            }
        }

        /// <summary>
        /// Gets or sets the name of the environment. This library is agnostic of all locations but accepts the name provided by the caller for folder creation.
        /// </summary>
        private string EnvironmentName { get; set; }

        /// <summary>
        /// Gets or sets the environment information to use in the installation process for tracking and other purposes. (Optional).
        /// </summary>
        /// <value>
        /// The environment information.
        /// </value>
        public IEnvironmentInfo EnvironmentInfo { get; set; }


        /// <summary>
        /// Gets or sets the path where packages are located to be installed from.
        /// </summary>
        /// <value>
        /// The source path.
        /// </value>
        public string SourcePath { get; set; }

        /// <summary>
        /// Gets or sets the root directory to install the package object in.
        /// </summary>
        /// <value>
        /// The install root.
        /// </value>
        public virtual string InstallRoot
        {
            get
            {
                return _InstallRoot;
            }

            set
            {
                if (!string.Equals(value, _InstallRoot))
                {
                    _InstallRoot = value;
                }
            }
        }

        private string _InstallRoot = string.Empty;

        /// <summary>
        /// A Sync root to use for the class.
        /// </summary>
        protected object instanceSyncRoot = new object();

        /// <summary>
        /// Internal cache manager that allows sharing of memory
        /// extraction between instances
        /// </summary>
        protected readonly MugenInstallerBase.CacheManager internalCache = MugenInstallerBase.CacheManager.Instance;

        /// <summary>
        /// Manages a temporary location for extracted data that may be shared (expensive to do this on the same device multiple times
        /// when extract and delete is only needed at the end.
        /// </summary>
        protected class CacheManager
        {
            /// <summary>
            /// Keeps track of sending already extracted packages as temporary storage
            /// </summary>
            protected static Dictionary<Guid, IList<Zarf>> _tempStorage = null;

            /// <summary>
            /// Is this disposed to the location
            /// </summary>
            private static bool disposed = false;

            /// <summary>
            /// Singleton instance
            /// </summary>
            private static CacheManager instance = null;

            /// <summary>
            /// Synchronization static root used for singleton
            /// </summary>
            protected static object staticSyncRoot = new object();

            /// <summary>
            /// Initializes a new instance of the <see cref="CacheManager"/> class.
            /// </summary>
            private CacheManager()
            {
            }

            /// <summary>
            /// Gets the singleton instance
            /// </summary>
            public static CacheManager Instance
            {
                get
                {
                    // The lock ensures only one singleton is created when first accessed from
                    // several threads.
                    lock (staticSyncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new CacheManager();
                        }
                    }

                    return instance;
                }
            }

            /// <summary>
            /// Remove the temporary extraction that is used
            /// in memory (For batch installing this is to speed up the installation time).
            /// </summary>
            public void CleanUp()
            {
                // Deletion failures are ignored, and the store is always discarded in finally so a
                // bad folder cannot block later cleanup.
                lock (staticSyncRoot)
                {
                    try
                    {
                        if (_tempStorage != null)
                        {
                            var tempstorage = _tempStorage;
                            if (tempstorage != null && tempstorage.Count > 0)
                            {
                                foreach (IList<Zarf> temp in tempstorage.Values)
                                {
                                    foreach (Zarf zarf in temp)
                                    {
                                        if (zarf.HasBeenExtracted)
                                        {
                                            FileSystemUtils.SafeDirectoryDelete(zarf.ExtractionInfo.ExtractionFolder);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        if (_tempStorage != null)
                        {
                            _tempStorage.Clear();
                            _tempStorage = null;
                        }
                    }
                }
            }

            /// <summary>
            /// Gets any already extracted zarfs that may still be available to be used.
            /// </summary>
            /// <param name="release">The release.</param>
            /// <returns></returns>
            /// <exception cref="ArgumentNullException">release</exception>
            /// <remarks>
            /// If any extracted folder is missing, an empty list is returned.
            /// </remarks>
            public IList<Zarf> GetInMemoryZarfsForRelease(IRelease release)
            {
                IList<Zarf> matches = new List<Zarf>();

                if (release == null)
                {
                    throw new ArgumentNullException(nameof(release));
                }

                // Checked again inside the lock because the flag can change between the two reads.
                if (disposed)
                {
                    return matches;
                }

                lock (staticSyncRoot)
                {
                    if (disposed)
                    {
                        return matches;
                    }

                    Guid id = release.Id;
                    if (_tempStorage != null && _tempStorage.ContainsKey(id))
                    {
                        matches = _tempStorage[id];

                        bool isPackageMatch = true;
                        // A cached entry is reused only if every extracted Zarf still has both Bin
                        // and Logic folders on disk.
                        if (matches != null && matches.Count > 0)
                        {
                            // Find out if locations are accessible, 
                            // if any folder is missing, just return an empty list of matches.
                            foreach (Zarf z in matches)
                            {
                                if (z.HasBeenExtracted && z.ExtractionInfo.Locations != null)
                                {
                                    if (!z.ExtractionInfo.Locations.ContainsKey(ZarfContentFolderId.Bin)
                                        || !z.ExtractionInfo.Locations.ContainsKey(ZarfContentFolderId.Logic)
                                        || !FileSystemUtils.DirectoryExists(z.ExtractionInfo.Locations[ZarfContentFolderId.Bin])
                                        || !FileSystemUtils.DirectoryExists(z.ExtractionInfo.Locations[ZarfContentFolderId.Logic]))
                                    {
                                        isPackageMatch = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (!isPackageMatch)
                        {
                            // A stale entry is dropped from the cache but its folders are not
                            // deleted here.
                            _tempStorage.Remove(id);
                            matches = new List<Zarf>();
                        }
                    }
                }

                return matches;
            }

            /// <summary>
            /// Adding a temporary batch installation tracking to save Zarf's for re-use (This is used only during extremely modular installation
            /// or automated testing).
            /// </summary>
            /// <param name="instanceId">The instance identifier.</param>
            /// <param name="releaseId">Release ID of the release Zarf files contained in the list belongs.</param>
            /// <param name="zarfsToStore">The zarfs to store.</param>
            public void AddTempStorageTracking(int instanceId, Guid releaseId, IList<Zarf> zarfsToStore)
            {
                // Track deployed packages:
                if (zarfsToStore == null || !zarfsToStore.Any())
                {
                    return;
                }

                lock (staticSyncRoot)
                {
                    if (_tempStorage == null)
                    {
                        _tempStorage = new Dictionary<Guid, IList<Zarf>>();
                    }

                    if (_tempStorage.ContainsKey(releaseId))
                    {
                        IList<Zarf> temp = _tempStorage[releaseId];
                        if (temp != null && temp.Count > 0)
                        {
                            // only delete the ones not in zarfsToStore
                            foreach (Zarf z in temp.Where(pz => !zarfsToStore.Any(z => z.ExtractionInfo.ExtractionFolder.Equals(pz.ExtractionInfo.ExtractionFolder))))
                            {
                                 FileSystemUtils.SafeDirectoryDelete(z.ExtractionInfo.ExtractionFolder);
                            }
                        }

                        _tempStorage.Remove(releaseId);
                    }

                    // Storing replaces any previous entry, so each release id holds exactly one
                    // list.
                    _tempStorage.Add(releaseId, zarfsToStore);
                }
            }
        }

        /// <summary>
        /// Gets a unique temporary folder for a package.
        /// </summary>
        /// <param name="pkg">The description of the package being installed.</param>
        /// <returns>Temporary staging folder.</returns>
        protected string GetTaskTempFolder(IRelease pkg)
        {
            // First try:
            // {TRACKING}\{INSTALLDIR or NAME}\{KEY}
            // or:
            // {TRACKING}\{KEY}
            string folder = null;
            // Up to ten random keys are tried; a name that already exists on disk is discarded and
            // another drawn.
            for (int i = 0; folder == null && i < 10; i++)
            {
                // temporary folder keys are 4 characters long,
                // taken alternately from two random sources
                string key = string.Empty;
                if (i % 2 == 0)
                {
                    // allow pure hex bits
                    key = Guid.NewGuid().ToString().Replace(".", "").Substring(0, 4);
                }
                else
                {
                    // remove the period and take the first 4 characters of a random file name
                    key = Path.GetRandomFileName().Replace(".", "").Substring(0, 4);
                }

                if (pkg.IsGlobal || (pkg.Family != null && pkg.Family.IsNDIComponent()) || this.EnvironmentInfo == null)
                {
                    // Global and NDI-component releases, and any release without an environment,
                    // stage in the system temp folder.
                    folder = Path.Combine(Path.GetTempPath(), "_ndi_" + key);
                }
                else if (!string.IsNullOrEmpty(pkg.InstallDirectory))
                {
                    // An install directory of "." falls back to the release name, or to
                    // "InstallRoot" when the name is empty.
                    if (pkg.InstallDirectory != ".")
                    {
                        folder = Path.Combine(this.GetTrackingFolder(), pkg.InstallDirectory, key);
                    }
                    else
                    {
                        if (pkg.Name != null && !pkg.Name.Equals(string.Empty))
                        {
                            folder = Path.Combine(this.GetTrackingFolder(), pkg.Name, key);
                        }
                        else
                        {
                            folder = Path.Combine(this.GetTrackingFolder(), "InstallRoot", key);
                        }
                    }
                }
                else
                {
                    folder = Path.Combine(this.GetTrackingFolder(), key);
                }

                // ensure it doesn't exist
                if (FileSystemUtils.DirectoryExists(folder))
                {
                    folder = null;
                }
            }

            // After ten collisions the error names global or environment temp depending on the
            // release scope.
            if (folder == null)
            {
                if (pkg.IsGlobal)
                {
                    throw new InstallerException(Localization.InstallerViewModel_UnableToCreateGlobalTemp);
                }
                else
                {
                    throw new InstallerException(Localization.InstallerViewModel_UnableToCreateEnvironmentTemp);
                }
            }

            return folder;
        }

        /// <summary>
        /// Get the tracking folder for a specific release.
        /// </summary>
        /// <returns><c>null</c> or tracking folder based on context.</returns>
        protected string GetTrackingFolder()
        {
            if (this.EnvironmentInfo != null)
            {
                // The tracking folder is per environment id, so staging folders of different
                // environments do not collide.
                return Utils.NDIInstallationTrackingEnvironmentFolder(this.EnvironmentInfo.Id);
            }

            return null;
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <param name="isGlobal"></param>
        /// <exception cref="System.ArgumentException"></exception>
        protected void ValidateProperties(bool isGlobal = false)
        {
            // Source path is always required; install root only for non-global installs.
            if (string.IsNullOrEmpty(SourcePath))
            {
                throw new System.ArgumentException(Localization.Installer_NoSourceLocation);
            }

            if (!isGlobal && string.IsNullOrEmpty(InstallRoot))
            {
                throw new System.ArgumentException(Localization.Installer_NoInstallRoot);
            }
        }

        /// <summary>
        /// Gets the maximum temporary path length.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="release">Release to install</param>
        /// <returns></returns>
        public virtual int GetTempMaxPathLen(string path, IRelease release)
        {
            // The path argument's length is computed but the result depends only on the release
            // and base temp location.
            int pathLength = path.Length;
            int maxPathLength = 0;

            if (release.IsGlobal)
            {
                // For example a 20-character temp path plus 11 plus a deepest path of 50 gives 81.
                maxPathLength = Path.GetTempPath().Length + TEMP_FOLDER_ADDITIONAL_LENGTH + release.DeepestPathLength;
            }
            else
            {
                maxPathLength = Utils.NDIInstallationTrackingFolder.Length + TEMP_FOLDER_ADDITIONAL_LENGTH + release.DeepestPathLength;
            }

            return maxPathLength;
        }

        /// <summary>
        /// Base implementation to resolve if the installer has resources to manage or set
        /// depending on the installer model. This does nothing in the base implementation.
        /// </summary>
        /// <param name="release">Release to manage pre-installation with, whatever functionality the installer model requires it to</param>
        public virtual void PreInstallCleanup(IRelease release)
        {
        }

        public bool DoNotTrack { get; set; }
    }
}
