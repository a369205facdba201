using Infralution.Localization.Wpf;
using Cyletec.Mugen.Extensions;
using Cyletec.TORRALIX.Common;
using Cyletec.TORRALIX.Installer;
using Cyletec.TORRALIX.Installer.Models;
using Cyletec.TORRALIX.InstallerModel;
using Cyletec.TORRALIX.PluginInterfaces;
using Cyletec.TORRALIX.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace Cyletec.Mugen
{
    /// <summary>
    /// Container for all objects relevant to the installer application's state (aside from data managed by the state machine and ViewModls).
    /// </summary>
    public class InstallerState : IInstallerState, ICacheManager, IDisposable
    {
        #region constants

        /// <summary>
        /// Key used to remember whether or not the Remember Credentials binding should be remembered.
        /// This will be stored in one of the mugin settings.
        /// </summary>
        private static readonly String REMEMBERCREDS_SETTINGNAME = "RememberCredentials";
        private static readonly String KEEPFILES_SETTINGNAME = "KeepFilesInCache";
        private static readonly String CACHELOCATION_SETTINGNAME = "CacheLocation";
        private static readonly String CACHE_STR = "Cache";

        #endregion constants

        #region variables

        /// <summary>
        /// Holds all recently used cache locations
        /// </summary>
        private TORRALIX.UI.TORRALIXSynchronizedObservableCollection<String> _cacheLocationMRUs = null;

        /// <summary>
        /// Holds all recently used install locations
        /// </summary>
        private TORRALIX.UI.TORRALIXSynchronizedObservableCollection<String> _installRootMRUs = null;

        /// <summary>
        /// list of families the user selected to display on the review screen
        /// </summary>
        public List<IFamily> userSelectedEngineInstallationFamilies = null;

        /// <summary>
        /// Settings service used to read and write persistent settings
        /// </summary>
        private IMugenSettings _allSettings;

        /// <summary>
        /// Maps friendly names to the corresponding InstallationFamilyViewModels that the user selected.
        /// </summary>
        internal Dictionary<String, InstallationFamilyViewModel> _userSelectedFamiliesByNameMap = new Dictionary<string, InstallationFamilyViewModel>();

        /// <summary>
        /// For when we need to write a copy of our file as another name (Rebranding)
        /// </summary>
        private string _copyToName = String.Empty;

        private string _installLocation = String.Empty;

        private readonly object SelectionLock = new object();

        /// <summary>
        /// Whether or not we are writing to a custom install location
        /// </summary>
        public bool UserDefinedCacheInUse { get; set; } = false;
        #endregion variables

        #region public interface
        public InstallerState()
        {
        }

        /// <summary>
        /// Order matters here. The flags get their defaults first, then SetDefaultCache points the
        /// cache at the default folder, and then ReadPersistentSettings lets stored values override
        /// it. The MRU lists load last because LoadCacheMRUs falls back to the resulting
        /// CacheLocation.
        /// </summary>
        public void Initialize(IMugenSettings settings)
        {
            _allSettings = settings;

            CheckInternetConnectivityCompleted = false;
            DownloadUserSelectedReleasesCompleted = false;
            DownloadUserSelectedReleasesFailed = false;
            FriendlyLocation = string.Empty;
            InternetConnectionAvailable = false;
            KeepFilesInCache = true;
            ReleaseInstallationAndRecordingCompleted = false;
            UserDefinedCacheInUse = false;
            UserName = string.Empty;

            // This throws if the application data folder or the default cache folder cannot be
            // created, so IsInitialized stays false.
            SetDefaultCache();
            ReadPersistentSettings();

            // The MRU lists are wrapped in synchronized collections so that background tasks and
            // the UI can share them.
            _installRootMRUs = new TORRALIX.UI.TORRALIXSynchronizedObservableCollection<string>(MRU.LoadImmediate("InstallRoot"));
            _cacheLocationMRUs = new TORRALIX.UI.TORRALIXSynchronizedObservableCollection<string>(LoadCacheMRUs());

            IsInitialized = true;
        }

        /// <summary>
        /// Single instance of state associated with the wizard sequence.
        /// </summary>
        public static InstallerState Instance { get; private set; } = new InstallerState();
        #endregion public interface

        #region private methods

        #region settings read/write

        #region static settings

        /// <summary>
        /// Whether or not the installation file has been initialized
        /// </summary>
        public static bool IsInitialized { get; private set; }
        
        #endregion

        #region persistent settings

        /// <summary>
        /// Reads all settings from the settings service
        /// </summary>
        public void ReadPersistentSettings()
        {
            // A setting that is missing or cannot be parsed leaves the current value unchanged.
            // For example, a stored "yes" is not a valid Boolean, so KeepFilesInCache keeps its
            // previous value.
            if (_allSettings.ContainsSetting(KEEPFILES_SETTINGNAME))
            {
                bool keepFiles = false;
                if (Boolean.TryParse(_allSettings.GetSettingValue(KEEPFILES_SETTINGNAME), out keepFiles))
                {
                    KeepFilesInCache = keepFiles;
                }
             }
            // Going through the CacheLocation setter also sets UserDefinedCacheInUse to true.
            if (_allSettings.ContainsSetting(CACHELOCATION_SETTINGNAME))
            {
                CacheLocation = _allSettings.GetSettingValue(CACHELOCATION_SETTINGNAME);
            }
            // default to Remembering credentials
            RememberCredentials = true;
            // Every read resets this to true first, so only a stored "False" that parses turns it
            // off.
            if (_allSettings.ContainsSetting(REMEMBERCREDS_SETTINGNAME))
            {
                bool rememberCreds = false;
                if (Boolean.TryParse(_allSettings.GetSettingValue(REMEMBERCREDS_SETTINGNAME), out rememberCreds))
                {
                    RememberCredentials = rememberCreds;
                }
            }
        }

        /// <summary>
        /// Writes all settings to the settings service
        /// </summary>
        public void SavePersistentSettings()
        {
            // Booleans are written with ToString ("True" or "False"), which Boolean.TryParse in
            // ReadPersistentSettings reads back.
            _allSettings.AddOrUpdateSetting(KEEPFILES_SETTINGNAME, KeepFilesInCache.ToString());
            _allSettings.AddOrUpdateSetting(CACHELOCATION_SETTINGNAME, CacheLocation); 
            _allSettings.AddOrUpdateSetting(REMEMBERCREDS_SETTINGNAME, RememberCredentials.ToString()); 
        }
        #endregion

        #endregion settings read/write

        #region cache methods

        /// <summary>
        /// Clears the cache if <see cref="KeepFilesInCache"/> is false.
        /// </summary>
        public void ClearCacheIfNecessary()
        {
            // When files are kept in the cache, the downloaded-file collection is left untouched
            // and nothing is deleted.
            if (!KeepFilesInCache)
            {
                // Clear the cache
                while (Cyletec.Mugen.InstallerEngine.FilesDownloaded.Count > 0)
                {
                    string file = null;
                    // TryTake removes each entry before the delete is attempted. A file that fails
                    // to delete is therefore dropped from the collection and will not be retried.
                    // Entries that are null or empty are skipped.
                    if (Cyletec.Mugen.InstallerEngine.FilesDownloaded.TryTake(out file) && !file.IsStringMissing())
                    {
                        // Each failure is swallowed per file, so one locked or inaccessible file
                        // does not stop the rest of the cache from being cleared.
                        try
                        {
                            if (File.Exists(file))
                            {
                                File.Delete(file);
                            }
                        }
                        catch (DirectoryNotFoundException)
                        {
                        }
                        catch (IOException)
                        {
                        }
                        catch (NotSupportedException)
                        {
                        }
                        catch (UnauthorizedAccessException)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the cache location MRUs
        /// </summary>
        /// <returns></returns>
        private System.Collections.Generic.IList<String> LoadCacheMRUs()
        {
            // The list that comes back is never empty. When nothing is stored, it holds the
            // current CacheLocation.
            List<String> mrus = MRU.LoadImmediate("CacheLocation");
            if (mrus.Count == 0)
            {
                // Nothing stored, ensure we have something to work with
                mrus.Add(CacheLocation);
            }

            return mrus;
        }


        /// <summary>
        /// Finds the non-cached packages.
        /// </summary>
        /// <param name="packagesToCheck">The packages to check.</param>
        /// <returns></returns>
        public IList<IRelease> FindNonCachedPackages(IList<IRelease> packagesToCheck)
        {
            // With no cache location, this returns an empty list rather than every package.
            // Callers cannot read "empty" as "everything is cached" unless a cache location is
            // set. A null packagesToCheck throws.
            List<IRelease> nonCachedPackages = new List<IRelease>();
            if (String.IsNullOrEmpty(CacheLocation))
            {
                return nonCachedPackages;
            }

            foreach (IRelease release in packagesToCheck)
            {
                // Only releases whose package is missing from CacheLocation are returned, in the
                // same order as the input.
                if (false == release.IsPackageInCache(CacheLocation))
                {
                    nonCachedPackages.Add(release);
                }
            }
            return nonCachedPackages;
        }
        #endregion cache methods
        #endregion private methods

        #region accessors

        /// <summary>
        /// Configuration retrieved via the Wizard for the environment export.
        /// </summary>
        public UserDefinedEnvironmentExportConfiguration ExportEnvironmentConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="IInstallerEngine"/> instance to use while installing.
        /// </summary>
        public IInstallerEngine InstallerEngine { get; set; }

        /// <summary>
        /// Gets or sets the mapping between the name of endpoints displayed to the user to their respective
        /// configuration.
        /// </summary>
        public Dictionary<String, ServerConfiguration> LocationBaseUriMapping { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        public String UserName
        {
            get
            {
                return _userName;
            }
            set
            {

                _userName = value;
            }
        }
        private String _userName = string.Empty;

        /// <summary>
        /// Gets or sets whether or not we should store the user's password.
        /// </summary>
        public bool RememberCredentials { get; set; } = false;

        /// <summary>
        /// Gets or sets whether an asynchronous attempt has completed to determine if network connectivity is available.
        /// </summary>
        public bool CheckInternetConnectivityCompleted { get; set; } = false;

        /// <summary>
        /// Gets or sets whether network connectivity is available.
        /// </summary>
        public bool InternetConnectionAvailable { get; set; } = false;

        /// <summary>
        /// Gets or sets all information entered by the user of a new environment or SDK that is to be generated.
        /// </summary>
        public NewEnvironmentDetails NewEnvironmentDetails { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="IEnvironmentInfo"/> that was selected by the user to uninstall.  If this object is
        /// defined, it assumes the role of <see cref="SelectedEnvironmentInstance"/> in most cases.
        /// </summary>
        public IEnvironmentInfo SelectedEnvironmentInstance { get; set; }

        /// <summary>
        /// Gets the <see cref="Release"/>s that the user selected.  Often defined after the pre-install package compatibility callback.
        /// Initialized after the CommonFamilies collection is populated.
        /// </summary>
        public TORRALIX.UI.TORRALIXSynchronizedObservableCollection<InstallationFamilyViewModel> InstallationFamilies { get; set; }

        /// <summary>
        /// Gets the compatible <see cref="IBundle"/>s that can be installed.  They can exist for an environment or an individual SDK.
        /// </summary>
        public IList<IOption> CompatibleBundles { get; set; }

        /// <summary>
        /// Gets or sets whether the user defined releases are downloaded to the cache.  Fail and success states are determined elsewhere.
        /// </summary>
        public bool DownloadUserSelectedReleasesCompleted { get; set; } = false;

        /// <summary>
        /// Gets or sets whether the user defined releases were able to be downloaded to the cache.
        /// </summary>
        public bool DownloadUserSelectedReleasesFailed { get; set; } = false;

        /// <summary>
        /// Gets or sets whether the Pre-Install prechecks have been performed successfully.  Note, their ultimate compatibility
        /// may be dependent on user responses to the validations.
        /// </summary>
        public bool ReleasePrechecksCompleted { get; set; } = false;

        /// <summary>
        /// Gets or sets whether an attempt to both install and record the <see cref="Release"/>s <see cref="InstallerState.SelectedRelease"/> has completed.
        /// </summary>
        public bool ReleaseInstallationAndRecordingCompleted { get; set; } = false;

        /// <summary>
        /// Gets or sets the path into which <see cref="Cyletec.Mugen.IRelease.InstallationName"/> should be installed.
        /// </summary>
        public String InstallLocation
        {
            get
            {
                // A selected environment takes priority. Without one, the path falls back to the
                // entry assembly's location.
                if (SelectedEnvironmentInstance != null)
                {
                    return SelectedEnvironmentInstance.GetInstallationPath();
                }

                return Utils.TORRALIXEntryAssemblyLocation;
            }
        }

        /// <summary>
        /// Gets or sets whether or not the file cache should be purged regardless.
        /// </summary>
        public bool KeepFilesInCache { get; set; }

        /// <summary>
        /// Gets the path to the default cache location
        /// </summary>
        public String DefaultCacheLocation { get; private set; }

        /// <summary>
        /// Gets the current Cache path
        /// </summary>
        public String CacheLocation
        {
            get
            {
                return _cacheLocation;

            }
            // Any assignment marks the cache as user defined, including the assignment
            // SetDefaultCache makes.
            set
            {
                _cacheLocation = value;
                UserDefinedCacheInUse = true;
            }
        }
        private String _cacheLocation = string.Empty;

        public Uri Location
        {
            get
            {
                // This returns null when no location is chosen or the chosen name is not in the
                // mapping. LocationBaseUriMapping must be set before this is read.
                if (FriendlyLocation.IsStringMissing() || !LocationBaseUriMapping.ContainsKey(_friendlyLocation))
                {
                    return null;
                }

                return LocationBaseUriMapping[_friendlyLocation].Uri;
            }
        }

        public AuthenticationMode AuthenticationMode
        {
            get
            {
                // An unknown or missing location falls back to Basic authentication instead of
                // failing.
                if (FriendlyLocation.IsStringMissing() || !LocationBaseUriMapping.ContainsKey(_friendlyLocation))
                {
                    // default to Basic
                    return AuthenticationMode.Basic;
                }

                return LocationBaseUriMapping[_friendlyLocation].AuthenticationMode;
            }
        }

        public string FriendlyLocation
        {
            get
            {
                // On first read, this lazily picks the first mapping key, so the result depends on
                // the dictionary's key order. If the mapping is empty, it stays empty.
                if (_friendlyLocation.IsStringMissing())
                {
                    var friendlyLocations = FriendlyLocationList;
                    if (friendlyLocations != null && friendlyLocations.Count > 0)
                    {
                        _friendlyLocation = friendlyLocations[0];
                    }
                }

                return _friendlyLocation;
            }
            set
            {
                // Empty values are ignored, so once a location is chosen it cannot be cleared
                // through this setter.
                if (value.IsStringMissing() || _friendlyLocation == value)
                {
                    return;
                }
                _friendlyLocation = value;
            }
        }
        private string _friendlyLocation = string.Empty;

        public IList<string> FriendlyLocationList
        {
            get
            {
                // Each read returns a fresh copy of the mapping's keys, so changing the list does
                // not change the mapping.
                return new List<String>(LocationBaseUriMapping.Keys);
            }
            set
            {
                _friendlyLocationList = value;
            }
        }
        private IList<string> _friendlyLocationList = new List<string>();

        /// <summary>
        /// This returns the first key whose Uri matches, or an empty string when the uri is null or
        /// nothing matches.
        /// </summary>
        public String GetFriendlyLocationName(Uri locationUri)
        {
            if (locationUri == null || LocationBaseUriMapping.Count == 0)
            {
                return String.Empty;
            }

            foreach (var kvp in LocationBaseUriMapping)
            {
                if (kvp.Value.Uri.Equals(locationUri))
                {
                    return kvp.Key;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Ensures the application data folder, a temp cache folder and the default cache folder exist, and uses the default cache folder as the cache location
        /// </summary>
        private void SetDefaultCache()
        {
            String nonRedirectedValue = Utils.TORRALIXApplicationDataFolder;
            if (!Directory.Exists(nonRedirectedValue))
            {
                Directory.CreateDirectory(nonRedirectedValue);
            }

            // Atomically create the temp cache folder.
            bool created = false;
            // Random names are retried until one folder is actually created. This covers both an
            // existing folder with the same name and an IOException from a race on creation.
            // Example name: "_torralix_" followed by the 11 characters of GetRandomFileName with
            // its dot removed.
            do
            {
                string tempCacheLocation = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "_torralix_" + System.IO.Path.GetRandomFileName().Replace(".", ""));
                if (!Directory.Exists(tempCacheLocation))
                {
                    try
                    {
                        // Atomically create the temp cache folder.
                        Directory.CreateDirectory(tempCacheLocation);
                        created = true;
                    }
                    catch (IOException e)
                    {
                        // An IOException with this HResult is rethrown instead of retried, so the
                        // loop does not spin forever on it. Any other IOException leads to another
                        // attempt with a new name.
                        if (e.HResult == -2147024784)
                        {
                            throw;
                        }
                    }
                }
            } while (!created);

            nonRedirectedValue = System.IO.Path.Combine(Utils.TORRALIXApplicationDataFolder, CACHE_STR);
            if (!Directory.Exists(nonRedirectedValue))
            {
                Directory.CreateDirectory(nonRedirectedValue);
            }

            // Both properties start at the same folder. DefaultCacheLocation has a private setter,
            // so after this only CacheLocation can change.
            CacheLocation = DefaultCacheLocation = nonRedirectedValue;
        }

        
        /// <summary>
        /// Cache the passed value for multiple downloads. If the cacheLocation is null or is read only, an error result is returned.
        /// </summary>
        /// <param name="cacheLocation">local path that the user wishes to keep installer files to</param>
        /// <param name="keepFilesInCache">whether or not to keep files cached after installation is complete</param>
        /// <returns></returns>
        public RequestResult SetCacheLocation(string cacheLocation, bool keepFilesInCache, bool bOverrideWriteCheck = false)
        {
            if (string.IsNullOrEmpty(cacheLocation))
            {
                // A null or empty path is rejected even when the write check is overridden.
                return new RequestResult(Cyletec.TORRALIX.InstallerModel.Properties.Localization.InstallerModel_InvalidCacheLocation, RequestResult.Result.Error);
            }
            else if (!bOverrideWriteCheck)
            {
                // This normalises the path so equal folders produce the same MRU entry. For
                // example, "C:\Cache\" becomes "C:\Cache". With bOverrideWriteCheck, the path is
                // stored exactly as given and is not checked for read-only access.
                cacheLocation = Path.GetFullPath(cacheLocation);
                cacheLocation = cacheLocation.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                if (Utils.IsDirectoryReadOnly(cacheLocation))
                {
                    return new RequestResult(string.Format(Cyletec.TORRALIX.InstallerModel.Properties.Localization.InstallerModel_ReadOnlyCacheLocation, cacheLocation), RequestResult.Result.CrititcalError);
                }
            }

            // The MRU entries are written before the properties are updated, and both writes
            // happen on every successful call.
            MRU.AddImmediate("CacheLocation", cacheLocation);
            CacheLocation = cacheLocation;

            MRU.AddImmediate("KeepCache", keepFilesInCache.ToString());
            KeepFilesInCache = keepFilesInCache;

            return RequestResult.Success;
        }

        public void initializeEnvironmentCollections()
        {
            // These get new instances rather than being cleared, so anyone still holding the old
            // dictionary or list keeps its contents.
            _userSelectedFamiliesByNameMap = new Dictionary<string, InstallationFamilyViewModel>();
            this.userSelectedEngineInstallationFamilies = new List<IFamily>();
        }

        /// <summary>
        /// Used to reinitialize any collections that should expect to install multiple times
        /// </summary>
        public void InitializeAllCollections()
        {
            // This also replaces InstallationFamilies, so a bound view has to pick up the new
            // collection instance.
            this.InstallationFamilies = new TORRALIX.UI.TORRALIXSynchronizedObservableCollection<InstallationFamilyViewModel>();
            initializeEnvironmentCollections();            
        }
        #endregion accessors

        #region events

        /// <summary>
        /// Handle the event that the connectivity check has completed.
        /// </summary>
        /// <param name="obj"></param>
        private void _engine_CheckInternetConnectivityCompleted(RequestResult obj)
        {
            // On failure, CheckInternetConnectivityCompleted is left as it was; only the
            // availability flag is set to false. A success result still reports offline unless the
            // engine's status is Online.
            if (RequestResult.Result.Success == obj.ResultType)
            {
                CheckInternetConnectivityCompleted = true;
                InternetConnectionAvailable = InstallerEngine.ConnectionStatus == InstallerConnectivity.Online;
            }
            else
            {
                InternetConnectionAvailable = false;
            }
        }
        #endregion events

        #region IInstallerState Members

        public void Dispose()
        {
        }
        #endregion

        #region ICacheManager
        public TORRALIX.UI.TORRALIXSynchronizedObservableCollection<string> InstallRootMRUs
        {
            get
            {
                return _installRootMRUs;
            }
        }

        public TORRALIX.UI.TORRALIXSynchronizedObservableCollection<string> CacheLocationMRUs
        {
            get
            {
                return _cacheLocationMRUs;
            }
        }
        #endregion

        /// <summary>
        /// This requires NewEnvironmentDetails to be set. The new environment becomes the selected
        /// one and is used by SelectPackages.
        /// </summary>
        public IEnvironmentInfo CreateEnvironment()
        {
            var newEnv = NewEnvironmentDetails.CreateEnvironment();
            SelectedEnvironmentInstance = newEnv;
            return newEnv;
        }
        
        public Task SelectPackagesAsync(IEnumerable<IBundle> bundles = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The lock serialises concurrent selections so two runs never change family actions at
            // the same time. If the token is already cancelled, the task is cancelled without
            // running.
            return Task.Run(() =>
            {
                lock (SelectionLock)
                {
                    this.SelectPackages(bundles, cancellationToken);
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Call this to select the packages
        /// </summary>
        /// <param name="bundles"></param>
        /// <param name="cancellationToken"></param>
        public void SelectPackages(IEnumerable<IBundle> bundles = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            List<SelectionException> errors = new List<SelectionException>();

            // The locale is applied before SetEnvironment and again after the add-ons are
            // selected, so the toolset family ends up with the user's locale.
            var workSpaceTemplate = NewEnvironmentDetails.GetToolset();
            if (workSpaceTemplate != null && workSpaceTemplate.Family.IsUnityToolset() && !string.IsNullOrEmpty(NewEnvironmentDetails.Locale))
            {
                workSpaceTemplate.Family.UnityLocale = NewEnvironmentDetails.Locale;
            }

            // The engine must know the environment before any release or family is selected. A
            // failure here throws straight away.
            InstallerEngine.SetEnvironment(SelectedEnvironmentInstance).ThrowIfFailure();
            cancellationToken.ThrowIfCancellationRequested();

            foreach (IRelease release in SelectedEnvironmentInstance.Sdks)
            {
                release.Family.ReleaseSelected = release;
            }

            // This is for the case that the user's toolset has installed an SDK via the SDK template
            if (workSpaceTemplate != null && SelectedEnvironmentInstance.Sdks.All(sdk=>sdk != workSpaceTemplate))
            {
                workSpaceTemplate.Family.ReleaseSelected = workSpaceTemplate;
            }

            if (NewEnvironmentDetails.AddOns != null)
            {
                // Lower DependencyDepth goes first. Each failure is ignored, so one bad add-on
                // does not block the others and is not reported in the AggregateException.
                foreach (IRelease release in NewEnvironmentDetails.AddOns.OrderBy(ao => ao.DependencyDepth))
                {
                    try
                    {
                        release.Family.ReleaseSelected = release;
                    }
                    catch
                    {
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            if (workSpaceTemplate != null && workSpaceTemplate.Family.IsUnityToolset() && !string.IsNullOrEmpty(NewEnvironmentDetails.Locale))
            {
                workSpaceTemplate.Family.UnityLocale = NewEnvironmentDetails.Locale;
            }

            // Set the bundle
            foreach (IBundle bundle in bundles ?? Enumerable.Empty<IBundle>())
            {
                bundle.Families.ForEach(f1 =>
                {
                    // Only untouched (Action None), compatible, non-recorder families are changed,
                    // so earlier choices are never overwritten.
                    if (f1.AddOnParent == null && !f1.RecorderOnly && f1.FamilyCompatible && f1.Action == InstallerAction.None)
                    {
                        try
                        {
                            f1.Action = InstallerAction.Install;
                        }
                        catch (System.Exception e)
                        {
                            errors.Add(new SelectionException()
                            {
                                Id = f1.Id, 
                                Exception = e
                            });
                        }
                    }
                    cancellationToken.ThrowIfCancellationRequested();
                });
                bundle.Releases.ForEach(r1 =>
                {
                    if (!r1.Family.IsAddOn() && !r1.Family.RecorderOnly && r1.Family.FamilyCompatible && r1.Family.Action == InstallerAction.None)
                    {
                        try
                        {
                            r1.Family.ReleaseSelected = r1;
                        }
                        catch (System.Exception e)
                        {
                            errors.Add(new SelectionException()
                            {
                                Id = r1.Id,
                                Exception = e
                            });
                        }
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                });

                bundle.Families.ForEach(f2 =>
                {
                    // An incompatible add-on whose parent is compatible gets the parent installed.
                    // The add-on itself is then reconsidered by the check that follows.
                    if (f2.IsAddOn() && !f2.FamilyCompatible && f2.AddOnParent != null && f2.Action == InstallerAction.None && f2.AddOnParent.FamilyCompatible)
                    {
                        try
                        {
                            f2.AddOnParent.Action = InstallerAction.Install;
                        }
                        catch (System.Exception e)
                        {
                            errors.Add(new SelectionException()
                            {
                                Id = f2.AddOnParent.Id,
                                Exception = e
                            });
                        }
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    if (f2.AddOnParent != null && !f2.RecorderOnly && f2.FamilyCompatible && f2.Action == InstallerAction.None)
                    {
                        try 
	                    { 
                            f2.Action = InstallerAction.Install;
	                    }
	                    catch (System.Exception e)
	                    {
                            errors.Add(new SelectionException()
                            {
                                Id = f2.Id,
                                Exception = e
                            });
	                    }
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                });

                bundle.Releases.ForEach(r2 =>
                {
                    if (r2.Family.IsAddOn() && !r2.Family.FamilyCompatible && r2.AddOnParents.Any())
                    {
                        // Only the first parent is considered for a release with several add-on
                        // parents.
                        var parent = r2.AddOnParents.First().Family;
                        if (parent != null && parent.FamilyCompatible && parent.Action == InstallerAction.None)
                        {
                            try
                            {
                                parent.Action = InstallerAction.Install;
                            }
                            catch (System.Exception e)
                            {
                                errors.Add(new SelectionException()
                                {
                                    Id = parent.Id,
                                    Exception = e
                                });
                            }
                        }
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    if (r2.Family.IsAddOn() && !r2.Family.RecorderOnly && r2.Family.FamilyCompatible && r2.Family.Action == InstallerAction.None)
                    {
                        try
                        {
                            r2.Family.ReleaseSelected = r2;
                        }
                        catch (System.Exception e)
                        {
                            errors.Add(new SelectionException()
                            {
                                Id = r2.Id,
                                Exception = e
                            });
                        }
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                });
            }

            // Selection errors are collected and thrown together only after every bundle has been
            // processed. A cancellation throws at once and discards any collected errors.
            if (errors.Count > 0)
            {
                throw new AggregateException(errors);
            }

            cancellationToken.ThrowIfCancellationRequested();
        }
    }

    /// <summary>
    /// This carries the id of the family or release whose selection failed, together with the
    /// exception it raised.
    /// </summary>
    public class SelectionException : Exception
    {
        public Guid Id { get; set; }
        public Exception Exception { get; set; }
    }

}
