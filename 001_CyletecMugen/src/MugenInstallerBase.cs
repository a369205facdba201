/*
 * Provides the shared base for installers: the IInstaller operations stay abstract, and the class
 * supplies settable path properties, temp folder naming, property checks and a temp path length
 * estimate. A static count of live instances rises in each constructor and falls in the finalizer.
 * When it reaches zero, the nested CacheManager singleton deletes every extracted folder it
 * tracks. CacheManager holds the extracted Zarf archives for each release ID under one static
 * lock. It returns them only while their folders still exist, and deletes folders that a newly
 * stored list supersedes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Cyletec.NDI.Common;
using Cyletec.NDI.Installer;
using Cyletec.NDI.Localization;
using Cyletec.NDI.Utilities;
using Cyletec.Zarf.v1;

namespace Cyletec.Mugen
{
    public abstract class MugenInstallerBase : IInstaller
    {
        #region Protected Fields

        protected object instanceSyncRoot = new object();
        /// <summary>
        /// Every instance shares the one CacheManager singleton.
        /// </summary>
        protected readonly CacheManager internalCache = CacheManager.Instance;
        protected BackgroundWorker worker;

        #endregion Protected Fields

        #region Private Fields

        private bool disposed;
        private Guid installerContext;

        #endregion Private Fields

        #region Abstract Members

        public abstract int GetInstallationMaxPathLen(IEnvironmentInfo environment, IRelease release);

        public abstract void LoadEnvironmentMetadata(FileEnvironmentImportConfiguration configuration, IProgress<int, string> progress);

        public abstract void ExportEnvironment(FileEnvironmentExportConfiguration configuration, IProgress<int, string> progress);

        public abstract void ImportEnvironment(FileEnvironmentImportConfiguration configuration, IProgress<int, string> progress);

        public abstract Task<List<string>> SearchUserModifiedFilesAsync(IRelease release);

        public abstract Task<List<string>> GetPreInstallReleaseInstructionsAsync(IRelease release);

        public abstract Task<List<string>> GetPostInstallReleaseInstructionsAsync(IRelease release);

        public abstract void PreInstall(IRelease release, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler);

        public abstract void PreUninstall(IRelease release, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler);

        public abstract void PostInstall(IRelease release, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler);

        public abstract void Install(IRelease release, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler);

        public abstract void Uninstall(IRelease release, UninstallationMode mode, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler);

        public abstract void Cancel();

        public abstract void DeleteInstallRoot(string folder, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler complete);

        public abstract void MoveInstallRoot(string src, string dest, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler complete);

        public abstract void CopyInstallRoot(string src, string dest, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler complete);

        #endregion Abstract Members

        #region Public Properties

        /// <summary>
        /// Getter to tell if long term caching has been disabled for this installer instance.
        /// </summary>
        public bool DisableLongTermCaching { get; set; }

        /// <summary>
        /// Environment root for non-global temp folders; when null, GetTaskTempFolder falls back to
        /// the system temp folder.
        /// </summary>
        public string EnvironmentInfo { get; set; }

        public string SourcePath { get; set; }

        public string InstallRoot { get; set; }

        #endregion Public Properties

        #region Public Methods

        public MugenInstallerBase()
        {
            // This static count of live installers is shared by all subclasses. It is updated
            // atomically, because volatile does not make ++ or -- atomic.
            Interlocked.Increment(ref refCounter);
            // Each installer gets a fresh context GUID, exposed through InstallerContext.
            installerContext = Guid.NewGuid();
        }

        ~MugenInstallerBase()
        {
            // Runs on the finalizer thread at an unpredictable time after an instance becomes
            // unreachable. The instance whose decrement reaches zero cleans the shared cache for
            // all of them.
            if(Interlocked.Decrement(ref refCounter) <= 0)
            {
                internalCache.CleanUp();
            }
        }

        public Guid InstallerContext
        {
            get { return installerContext; }
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Picks a temp folder name that does not exist yet, but does not create the folder. Up to
        /// ten tries alternate GUID-based names on even attempts and random-file-name names on odd
        /// ones, each cut to four characters after dots are removed. A name that already exists is
        /// discarded and retried. After ten collisions it throws, with a message chosen by whether
        /// the package is global.
        /// </summary>
        protected string GetTaskTempFolder(IRelease pkg)
        {
            string taskTempFolder = null;
            //Attempt to use a random temp folder 10 times
            //Guid generated then random filename then fail (no reason to go forever)
            for (int attempt = 0; taskTempFolder == null && attempt < 10; attempt++)
            {
                string randomString = string.Empty;
                if (attempt % 2 == 0)
                {
                    // For example, a GUID starting "1a2b" yields "1a2b", and a random file name
                    // such as "ab3cd9ef.k2l" yields "ab3c".
                    randomString = Guid.NewGuid().ToString().Replace(".", String.Empty).Substring(0, 4);
                }
                else
                {
                    randomString = Path.GetRandomFileName().Replace(".", String.Empty).Substring(0, 4);
                }

                // Global packages, NDI components and packages without an environment go in the
                // system temp folder; everything else goes under the environment's .ndi folder.
                if (pkg.IsGlobal || (pkg.Family != null && pkg.Family.IsNDIComponent()) || EnvironmentInfo == null)
                {
                    //Use "OS" temp for global packages and components
                    taskTempFolder = Path.Combine(Path.GetTempPath(), "_ndi_" + randomString);
                }
                else
                {
                    // For example, an EnvironmentInfo of D:\Env gives D:\Env\.ndi\ab3c, while the
                    // branch above gives _ndi_ab3c under the system temp folder.
                    taskTempFolder = Path.Combine(EnvironmentInfo, ".ndi\\", randomString);
                }
                if (Directory.Exists(taskTempFolder))
                {
                    taskTempFolder = null;
                }
            }

            if (taskTempFolder == null)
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

            return taskTempFolder;
        }

        /// <summary>
        /// Always requires SourcePath, and requires InstallRoot unless isGlobal; a missing one
        /// throws ArgumentException with a localized message.
        /// </summary>
        protected void ValidateProperties(bool isGlobal = false)
        {
            if (String.IsNullOrEmpty(this.SourcePath))
            {
                throw new ArgumentException(Localization.Installer_NoSourceLocation);
            }
            if (!isGlobal && String.IsNullOrEmpty(this.InstallRoot))
            {
                throw new ArgumentException(Localization.Installer_NoInstallRoot);
            }
        }

        #endregion Protected Methods

        #region Public Methods

        /// <summary>
        /// Estimates the longest path extraction could produce as base folder length plus
        /// TEMP_FOLDER_ADDITIONAL_LENGTH plus the release's deepest relative path. For a global
        /// release the base is the system temp path, e.g. 20 + 11 + 100 = 131. Otherwise the
        /// environment's installation path length takes its place.
        /// </summary>
        public virtual int GetTempMaxPathLen(IEnvironmentInfo environment, IRelease release)
        {
            int envLen = EnvironmentInfoExtensions.GetInstallationPath(environment).Length;

            int totalLen = 0;
            if (release.IsGlobal)
            {
                totalLen = Path.GetTempPath().Length +
                           MugenInstallerBase.TEMP_FOLDER_ADDITIONAL_LENGTH +
                           release.DeepestPathLength;
            }
            else
            {
                totalLen = envLen +
                           MugenInstallerBase.TEMP_FOLDER_ADDITIONAL_LENGTH +
                           release.DeepestPathLength;
            }

            return totalLen;
        }

        /// <summary>
        /// Empty default that subclasses may override.
        /// </summary>
        public virtual void PreInstallCleanup(IRelease release)
        {
        }

        #endregion Public Methods

        #region Public Fields

        public static readonly int TEMP_FOLDER_ADDITIONAL_LENGTH = 11;

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// Count of live instances across all subclasses, changed only through Interlocked.
        /// </summary>
        private static volatile int refCounter = 0;

        #endregion Private Fields

        #region Internal Cache Manager

        /// <summary>
        /// Process-wide singleton that tracks extracted Zarf archives per release; staticSyncRoot
        /// guards all of its static state.
        /// </summary>
        protected class CacheManager
        {
            private CacheManager() { }

            public static CacheManager Instance
            {
                get
                {
                    // Creation happens inside the lock, so concurrent first calls end up sharing
                    // one instance.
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
            /// Deletes the extraction folder of every tracked archive that was extracted and
            /// ignores any error. It then always clears and drops the dictionary, so the next
            /// AddTempStorageTracking starts afresh.
            /// </summary>
            public void CleanUp()
            {
                lock (staticSyncRoot)
                {
                    try
                    {
                        if (MugenInstallerBase.CacheManager._tempStorage != null)
                        {
                            Dictionary<Guid, IList<Zarf.v1.Zarf>> tempZarfs = MugenInstallerBase.CacheManager._tempStorage;
                            if (tempZarfs != null && tempZarfs.Count > 0)
                            {
                                foreach (IList<Zarf.v1.Zarf> zarfs in tempZarfs.Values)
                                {
                                    foreach (Zarf.v1.Zarf zarf in zarfs)
                                    {
                                        if (zarf.HasBeenExtracted)
                                        {
                                            Utils.SafeDirectoryDelete(zarf.ExtractionInfo.ExtractionFolder);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                    finally
                    {
                        if (MugenInstallerBase.CacheManager._tempStorage != null)
                        {
                            MugenInstallerBase.CacheManager._tempStorage.Clear();
                            MugenInstallerBase.CacheManager._tempStorage = null;
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the stored list for a release, or an empty list when none is stored. An
            /// extracted archive fails the check if its Locations map lacks the CacheDir or
            /// ReleaseDir entry, or if either folder no longer exists. One failure drops the whole
            /// entry and returns an empty list, so the caller never gets a partial extraction.
            /// Archives not yet extracted, or with no Locations map, pass. A null release throws
            /// ArgumentNullException.
            /// </summary>
            public IList<Zarf.v1.Zarf> GetInMemoryZarfsForRelease(IRelease release)
            {
                #region Zarf Parameter

                IList<Zarf.v1.Zarf> zarfsToRetrieve = new List<Zarf.v1.Zarf>();
                if (release == null) { throw new ArgumentNullException("release"); }

                if (disposed) { return zarfsToRetrieve; }

                #endregion

                lock (staticSyncRoot)
                {
                    if (disposed) { return zarfsToRetrieve; }

                    Guid releaseId = release.Id;

                    if (_tempStorage != null && _tempStorage.ContainsKey(releaseId))
                    {
                        #region Zarf Retrieval

                        zarfsToRetrieve = _tempStorage[releaseId];
                        bool fullyExtracted = true;

                        if (zarfsToRetrieve != null && zarfsToRetrieve.Count > 0)
                        {
                            foreach (Zarf.v1.Zarf zarf in zarfsToRetrieve)
                            {
                                if (zarf.HasBeenExtracted &&
											zarf.ExtractionInfo.Locations != null &&
											(!zarf.ExtractionInfo.Locations.ContainsKey(Zarf.v1.ZarfContentFolderId.CacheDir) ||
											 !zarf.ExtractionInfo.Locations.ContainsKey(Zarf.v1.ZarfContentFolderId.ReleaseDir) ||
											 !System.IO.Directory.Exists(zarf.ExtractionInfo.Locations[Zarf.v1.ZarfContentFolderId.CacheDir]) ||
											 !System.IO.Directory.Exists(zarf.ExtractionInfo.Locations[Zarf.v1.ZarfContentFolderId.ReleaseDir])))
                                {
                                    fullyExtracted = false;
                                    break;
                                }
                            }
                        }

                        if (!fullyExtracted)
                        {
                            _tempStorage.Remove(releaseId);
                            zarfsToRetrieve = new List<Zarf.v1.Zarf>();
                        }
                        #endregion
                    }

                    return zarfsToRetrieve;
                }
            }

            /// <summary>
            /// Stores a release's archive list in place of any earlier one and ignores null or
            /// empty lists. Before replacing, it deletes the extraction folders of old archives
            /// whose folder path no new archive uses, and keeps shared folders. For example, old
            /// folders A and B and new folders B and C delete only A.
            /// </summary>
            public void AddTempStorageTracking(int instanceId, Guid releaseId, IList<Zarf.v1.Zarf> zarfsToStore)
            {
                #region Validation

                if (zarfsToStore == null || !zarfsToStore.Any())
                {
                    return;
                }

                #endregion

                lock (staticSyncRoot)
                {
                    if (_tempStorage == null)
                    {
                        _tempStorage = new Dictionary<Guid, IList<Zarf.v1.Zarf>>();
                    }

                    if (_tempStorage.ContainsKey(releaseId))
                    {
                        IList<Zarf.v1.Zarf> zarfsToClean = _tempStorage[releaseId];
                        if (zarfsToClean != null && zarfsToClean.Count > 0)
                        {
                            foreach (Zarf.v1.Zarf zarfToClean in zarfsToClean.Where(pz => !zarfsToStore.Any(z => z.ExtractionInfo.ExtractionFolder.Equals(pz.ExtractionInfo.ExtractionFolder))))
                            {
                                Utils.SafeDirectoryDelete(zarfToClean.ExtractionInfo.ExtractionFolder);
                            }
                        }

                        _tempStorage.Remove(releaseId);
                    }

                    _tempStorage.Add(releaseId, zarfsToStore);
                }
            }

            /// <summary>
            /// Guards instance creation and every read or write of _tempStorage.
            /// </summary>
            protected static object staticSyncRoot = new object();
            /// <summary>
            /// Null until the first list is stored, and null again after CleanUp.
            /// </summary>
            protected static Dictionary<Guid, IList<Zarf.v1.Zarf>> _tempStorage = null;
            private static bool disposed = false;
            private static CacheManager instance = null;
        }

        #endregion
    }
}
