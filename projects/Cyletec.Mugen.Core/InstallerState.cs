/*
 * Holds the installer's shared state: the selected environment, the new-environment details, the
 * cache location and whether downloaded files are kept. The constructor creates the default cache
 * folder, lets stored settings override it, and loads the most-recently-used lists. SelectPackages
 * drives release selection in a fixed order. Environment SDKs, the toolset and add-ons are pinned
 * first. SelectAllFamilies then backtracks over the bundle families, and finally there are passes
 * over the remaining releases and families, with their errors collected into one
 * AggregateException. As the cache manager, it deletes tracked downloads on Dispose when files are
 * not kept.
 */
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.UI;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public class InstallerState : IInstallerState, ICacheManager, IDisposable
    {
        #region internal classes
        /// <summary>
        /// SelectAllFamilies catches this type in its own clause but treats it like any other
        /// exception. The exception is kept and rethrown only when no candidate succeeds.
        /// </summary>
        public class NoAvailableReleasesException : Exception
        {
            public NoAvailableReleasesException() : base() { }
        }
        #endregion


        /// <summary>
        /// ReadPersistentSettings reads this setting. A value that does not parse as a bool leaves
        /// KeepFilesInCache unchanged.
        /// </summary>
        private static readonly string KEEPFILES_SETTINGNAME = "KeepFilesInCache";
        /// <summary>
        /// ReadPersistentSettings reads this setting, and its value replaces the default cache path
        /// as given, with no check.
        /// </summary>
        public static readonly string CACHELOCATION_SETTINGNAME = "CacheLocation";
        private const string CACHE_STR = "Cache";
        private string _copyToName = string.Empty;
        private string _cacheLocation = string.Empty;
        private string _friendlyLocation = string.Empty;
        private string _installLocation = string.Empty;
        /// <summary>
        /// Only SelectPackagesAsync takes this lock, so overlapping async selections run one at a
        /// time; calling SelectPackages directly does not take it.
        /// </summary>
        private readonly object SelectionLock = new object();
        private NDIObservableCollection<string> _cacheLocationMRUs;
        private NDIObservableCollection<string> _installRootMRUs;
        private IMugenSettings _allSettings;

        public UserDefinedEnvironmentExportConfiguration ExportEnvironmentConfiguration { get; set; }
        public IInstallerEngine InstallerEngine { get; set; }
        public bool CheckInternetConnectivityCompleted { get; set; }
        public bool InternetConnectionAvailable { get; set; }
        public NewEnvironmentDetails NewEnvironmentDetails { get; set; }
        public IEnvironmentInfo SelectedEnvironmentInstance { get; set; }
        public IList<IOption> CompatibleBundles{ get; set; }
        /// <summary>
        /// With no environment selected, this falls back to the entry assembly's location.
        /// </summary>
        public string InstallLocation
        {
            get
            {
                if(SelectedEnvironmentInstance != null)
                {
                    return SelectedEnvironmentInstance.GetInstallationPath();
                }

                return Utils.NDIEntryAssemblyLocation;
            }
        }

        public bool KeepFilesInCache { get; set; }

        /// <summary>
        /// This is computed once when the type is first used: the application data folder joined
        /// with "Cache".
        /// </summary>
        public static readonly string DefaultCacheLocation = Path.Combine(Utils.NDIApplicationDataFolder, CACHE_STR);

        public string CacheLocation
        {
            get { return _cacheLocation; }
            set { _cacheLocation = value; }
        }

        #region constructors

        public InstallerState(IMugenSettings settings)
        {
            Initialize(settings);
        }

        #endregion

        /// <summary>
        /// The order matters here. SetDefaultCache runs before ReadPersistentSettings so that a
        /// stored cache location wins. LoadCacheMRUs runs last so that its fallback entry uses the
        /// final CacheLocation.
        /// </summary>
        private void Initialize(IMugenSettings settings)
        {
            _allSettings = settings;
            CheckInternetConnectivityCompleted = false;
            InternetConnectionAvailable = false;
            KeepFilesInCache = true;
            SetDefaultCache();
            ReadPersistentSettings();
            _installRootMRUs = new NDIObservableCollection<string>(MRU.LoadImmediate("InstallRoot"));
            _cacheLocationMRUs = new NDIObservableCollection<string>(LoadCacheMRUs());
        }

        /// <summary>
        /// A missing setting keeps the current value. Boolean.TryParse ignores case, so "false" and
        /// "FALSE" both turn caching off, while a value such as "no" changes nothing.
        /// </summary>
        public void ReadPersistentSettings()
        {
            if (_allSettings.ContainsSetting(KEEPFILES_SETTINGNAME))
            {
                bool cacheSetting = false;
                if (Boolean.TryParse(_allSettings.GetSettingValue(KEEPFILES_SETTINGNAME), out cacheSetting))
                {
                    KeepFilesInCache = cacheSetting;
                }
            }

            if (_allSettings.ContainsSetting(CACHELOCATION_SETTINGNAME))
            {
                CacheLocation = _allSettings.GetSettingValue(CACHELOCATION_SETTINGNAME);
            }
        }

        /// <summary>
        /// If SafeDirectoryCreate returns false, CacheLocation keeps its previous value, which is
        /// empty during construction. An exception is wrapped in InstallationEngineException, which
        /// makes the constructor fail.
        /// </summary>
        private void SetDefaultCache()
        {
            try
            {
                if (FileSystemUtils.SafeDirectoryCreate(DefaultCacheLocation))
                {
                    CacheLocation = DefaultCacheLocation;
                }
            }
            catch
            {
                throw new InstallationEngineException(String.Format("Can't create cache directory {0}", DefaultCacheLocation));
            }
        }

        /// <summary>
        /// An empty path returns InvalidInputs and changes nothing. Without the override, the path
        /// is made absolute and its trailing separators are trimmed, so "C:\Cache\" becomes
        /// "C:\Cache". A read-only folder then returns SystemError with nothing changed. With the
        /// override, the path is stored exactly as given and is not checked.
        /// </summary>
        public RequestResult SetCacheLocation(string cacheLocation, bool keepFilesInCache, bool bOverrideWriteCheck = false)
        {
            if(string.IsNullOrEmpty(cacheLocation))
            {
                return new RequestResult(Localization.InstallerModel_InvalidCacheLocation, RequestResult.Result.InvalidInputs);
            }

            if(!bOverrideWriteCheck)
            {
                cacheLocation = Path.GetFullPath(cacheLocation);
                cacheLocation = cacheLocation.TrimEnd(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

                if(FileSystemUtils.IsDirectoryReadOnly(cacheLocation))
                {
                    return new RequestResult(string.Format(Localization.InstallerModel_ReadOnlyCacheLocation, cacheLocation), RequestResult.Result.SystemError);
                }
            }

            // The most-recently-used history is written before CacheLocation is assigned.
            // CacheLocationMRUs is not reloaded here.
            MRU.AddImmediate("CacheLocation", cacheLocation);
            CacheLocation = cacheLocation;

            // The flag is stored as bool.ToString(), which gives "True" or "False".
            MRU.AddImmediate("KeepCache", keepFilesInCache.ToString());
            // Only InstallRootMRUs is rebuilt from storage here.
            _installRootMRUs = new NDIObservableCollection<string>(MRU.LoadImmediate("InstallRoot"));
            KeepFilesInCache = keepFilesInCache;
            return RequestResult.Success;
        }

        /// <summary>
        /// This does nothing while KeepFilesInCache is true. Otherwise it drains the static
        /// InstallerEngine.FilesDownloaded collection. Each path it takes is removed from tracking
        /// whether or not the delete succeeds, and every listed error is swallowed.
        /// </summary>
        public void ClearCacheIfNecessary()
        {
            if (!this.KeepFilesInCache)
            {
                while (Cyletec.Mugen.InstallerEngine.FilesDownloaded.Count > 0)
                {
                    string outputFilePath = null;
                    // TryTake can fail if another thread emptied the collection after the Count
                    // check. In that case the loop simply checks Count again.
                    if (Cyletec.Mugen.InstallerEngine.FilesDownloaded.TryTake(out outputFilePath))
                    {
                        if (!Utils.IsStringMissing(outputFilePath))
                        {
                            try
                            {
                                if (File.Exists(outputFilePath))
                                {
                                    File.Delete(outputFilePath);
                                }
                            }
                            catch (DirectoryNotFoundException)
                            {
                                // Path containing the file doesn't exist
                            }
                            catch (IOException)
                            {
                                // The file stays on disk but is no longer tracked, because it has
                                // already been taken from the collection.
                                continue;
                            }
                            catch (NotSupportedException)
                            {
                                // Path is malformed
                            }
                            catch (UnauthorizedAccessException)
                            {
                                // Unable to access the file
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With no stored history, the returned list holds the current CacheLocation so the list is
        /// never empty. That seed is not saved.
        /// </summary>
        private IList<string> LoadCacheMRUs()
        {
            var mru = MRU.LoadImmediate("CacheLocation");
            if (mru.Count == 0)
            {
                mru.Add(CacheLocation);
            }
            return mru;
        }

        /// <summary>
        /// Disposing is where downloaded files are removed when KeepFilesInCache is false.
        /// </summary>
        public void Dispose()
        {
            ClearCacheIfNecessary();
        }

        public NDIObservableCollection<string> InstallRootMRUs { get { return _installRootMRUs; } }
        public NDIObservableCollection<string> CacheLocationMRUs { get { return _cacheLocationMRUs; } }

        /// <summary>
        /// Picks a release for each family in order, backtracking through earlier families'
        /// candidates. Removes the current family from the list and passes each retry a fresh
        /// copy of the rest; an empty list returns at once.
        /// </summary>
        public void SelectAllFamilies(List<IFamily> families)
        {
            // For example, take the families [A, B], where A has the releases a1 and a2.
            // A.ReleaseSelected is set to a1 and the recursion runs on [B]. If B throws, a2 is
            // tried on [B]. If that also throws, the last exception is rethrown to this level's
            // caller. The order of the list decides which family is chosen first.
            if (!families.Any())
            {
                return;
            }
            IFamily family = families.First();
            // Pick the first release It Can to install
            var allReleases = family.GetBestReleasesToInstall();

            // A family with no releases is dropped, and the rest of the list is handled by
            // recursing on the same list, not a copy. An exception from that call escapes at once,
            // and the loop below then has nothing to try.
            if (!allReleases.Any())
            {
                families.Remove(family);
                SelectAllFamilies(families);
            }

            Exception exception = null;

            foreach (var candidateRelease in allReleases)
            {
                try
                {                    
                    // Select next release in the list
                    family.ReleaseSelected = candidateRelease;
                    families.Remove(family);
                    // Passing a copy keeps deeper levels, which remove their own families, from
                    // changing this level's list between retries.
                    SelectAllFamilies(new List<IFamily>(families));
                    exception = null;
                    break;
                }
                catch(NoAvailableReleasesException nex)
                {
                    exception = nex;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            }
            // This is reached only when every candidate failed. Rethrowing makes the caller move
            // on to its own next candidate.
            if(exception != null)
            {
                throw exception;
            }
        }

        /// <summary>
        /// The selection runs on the thread pool under SelectionLock. A token that is already
        /// cancelled stops the task before it runs.
        /// </summary>
        public Task SelectPackagesAsync(IEnumerable<IBundle> bundles = null, System.Threading.CancellationToken cancellationToken = default)
        {
            return Task.Run(() => { lock(SelectionLock) { this.SelectPackages(bundles, cancellationToken); } }, cancellationToken);
        }

        /// <summary>
        /// InstallerEngine, NewEnvironmentDetails and SelectedEnvironmentInstance must be set
        /// before this is called. Cancellation is checked between steps, so a cancel can leave some
        /// families already changed.
        /// </summary>
        public void SelectPackages(IEnumerable<IBundle> bundles = null, System.Threading.CancellationToken cancellationToken = default)
        {
            var errors = new List<SelectionException>();
            // pick up Unity locale associated with this instance
            var toolset = this.NewEnvironmentDetails.GetToolset();

            // The locale is written again after the selections below, so the toolset family ends
            // up with the locale from NewEnvironmentDetails whatever those selections did to it.
            if(toolset != null && toolset.Family.IsUnityToolset() && !string.IsNullOrEmpty(this.NewEnvironmentDetails.Locale))
            {
                toolset.Family.UnityLocale = this.NewEnvironmentDetails.Locale;
            }

            // If the engine rejects the environment, this throws before any release is selected.
            this.InstallerEngine.SetEnvironment(this.SelectedEnvironmentInstance)
                .ThrowIfFailure();

            #region Update using selections from top down based on dependency graph
            cancellationToken.ThrowIfCancellationRequested();
            // Each SDK already in the environment becomes the selected release of its family.
            foreach (var sdk in this.SelectedEnvironmentInstance.Sdks)
            {
                sdk.Family.ReleaseSelected = sdk;
            }

            // The toolset is selected only when it is not one of the environment's SDKs, which
            // were already pinned above.
            if(toolset != null && this.SelectedEnvironmentInstance.Sdks.All(sdk => sdk != toolset))
            {
                toolset.Family.ReleaseSelected = toolset;
            }

            if(this.NewEnvironmentDetails.AddOns != null)
            {
                // Add-ons are selected shallowest DependencyDepth first. A failing selection is
                // ignored so that the remaining add-ons are still tried.
                foreach (var addOn in this.NewEnvironmentDetails.AddOns.OrderBy(ao => ao.DependencyDepth))
                {
                    try 
                    {
                        addOn.Family.ReleaseSelected = addOn; 
                    } 
                    catch { /* Don't care */ }
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            if (toolset != null && toolset.Family.IsUnityToolset() && (!string.IsNullOrEmpty(this.NewEnvironmentDetails.Locale)))
            {
                toolset.Family.UnityLocale = this.NewEnvironmentDetails.Locale;
            }
            #endregion

            // A null bundles value becomes an empty sequence. The passes below then have nothing
            // to do, and SelectAllFamilies returns at once.
            var realCandidatePackages = bundles ?? Enumerable.Empty<IBundle>();
            // Force updating families after the first pass to finish family dependency discovery
            var allFamiliesToUpdate = realCandidatePackages.SelectMany(b => b.Families)
                .Distinct()
                .ToList();
            var allReleasesToUpdate = realCandidatePackages.SelectMany(b => b.Releases)
                .Distinct()
                .ToList();
            // Families are passed in by ascending DependencyDepth. A failure here escapes directly
            // and is not added to errors.
            SelectAllFamilies(allFamiliesToUpdate.OrderBy(f => f.DependencyDepth).ToList());
            // When we arrive here, every pertinent family will have a release selected now
            // Take one more pass to handle unselected Releases as best as possible using DependencyDepth

            // Selecting releases for families that already contain something compatible with the environment
            allReleasesToUpdate.ForEach(r1 =>
            {
                // Releases of compatible families that are neither add-ons nor recorder-only and
                // whose action is still Nothing get selected. A failure is recorded and the pass
                // continues.
                if (!r1.Family.IsAddOn() && 
                    !r1.Family.RecorderOnly &&
                    r1.Family.FamilyCompatible &&
                    r1.Family.Action == InstallerAction.Nothing)
                {
                    try
                    {
                        // Nothing has been selected for this family, selecting this release is safe
                        r1.Family.ReleaseSelected = r1;
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new SelectionException { Id = r1.Id, Exception = ex });
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();
            });

            // Selecting releases for families not compatible with the environment
            allFamiliesToUpdate.OrderBy(f => f.DependencyDepth)
                               .ForEach(f2 =>
            {
                // An incompatible add-on family that has no action yet moves its compatible parent
                // to Update.
                if(f2.IsAddOn() &&
                   !f2.FamilyCompatible &&
                    f2.AddOnParent != null &&
                    f2.Action == InstallerAction.Nothing &&
                    f2.AddOnParent.FamilyCompatible)
                {
                    try
                    {
                        f2.AddOnParent.Action = InstallerAction.Update;
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new SelectionException { Id = f2.AddOnParent.Id, Exception = ex });
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();

                // A compatible family that has an add-on parent and no action yet is set to Update
                // itself.
                if (f2.AddOnParent != null &&
                    !f2.RecorderOnly &&
                    f2.FamilyCompatible &&
                    f2.Action == InstallerAction.Nothing)
                {
                    try
                    {
                        f2.Action = InstallerAction.Update;
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new SelectionException { Id = f2.Id, Exception = ex });
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();
            });
            // For an incompatible add-on release, only the first entry in AddOnParents is
            // consulted, and its compatible, idle family is set to Update. A compatible add-on
            // family whose action is still Nothing then gets this release selected.
            allReleasesToUpdate.ForEach(r2 =>
            {
                // Selecting releases for families not not compatible with the environment
                if (r2.Family.IsAddOn() && 
                    !r2.Family.FamilyCompatible && 
                    r2.AddOnParents.Any())
                {
                    IFamily parentFamily = r2.AddOnParents.First().Family;
                    // Change parent action to Update
                    if (parentFamily != null && 
                        parentFamily.FamilyCompatible &&
                        parentFamily.Action == InstallerAction.Nothing)
                    {
                        try
                        {
                            parentFamily.Action = InstallerAction.Update;
                        }
                        catch (Exception ex)
                        {
                            errors.Add(new SelectionException { Id = parentFamily.Id, Exception = ex });
                        }
                    }
                }

                cancellationToken.ThrowIfCancellationRequested();

                if (r2.Family.IsAddOn() && 
                    !r2.Family.RecorderOnly &&
                    r2.Family.FamilyCompatible && 
                    r2.Family.Action == InstallerAction.Nothing)
                {
                    try
                    {
                        // Force Action now that the family action has changed to upgrade
                        r2.Family.ReleaseSelected = r2;
                    }
                    catch (Exception ex)
                    {
                        errors.Add(new SelectionException { Id = r2.Id, Exception = ex });
                    }
                }
                cancellationToken.ThrowIfCancellationRequested();
            });
            // Errors from all three passes are thrown together once every pass has run. Each
            // SelectionException carries the failing Id, with the cause in its Exception property.
            if (errors.Count > 0)
            {
                throw new AggregateException(errors);
            }

            // This catches a cancellation that arrives after the last pass.
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
