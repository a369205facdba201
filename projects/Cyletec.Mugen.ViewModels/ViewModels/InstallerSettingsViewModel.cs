using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>
    /// The installer's page of the settings popup (registered as "InstallerSettings"): the package
    /// cache folder and whether downloaded packages are kept there. The values are checked when the
    /// popup validates and handed to the cache manager and the settings when it saves.
    /// </summary>
    public class InstallerSettingsViewModel : ViewModelBase, IMugenTabModuleSettings
    {
        private readonly ICacheManager _cacheManager;
        private string _cacheLocation;
        private bool _keepFilesInCache;
        private string _error;

        public InstallerSettingsViewModel(ICacheManager cacheManager)
        {
            _cacheManager = cacheManager;
        }

        public string Header => Localization.InstallerDesktopView_InstallerTabHeader;

        public bool IsEnabled => true;

        public string ToolTip => string.Empty;

        public bool FocusRequested => false;

        public void SetFocusRequestSuccessful()
        {
        }

        public string CacheLocation
        {
            get => _cacheLocation;
            set => SetProperty(ref _cacheLocation, value);
        }

        public bool KeepFilesInCache
        {
            get => _keepFilesInCache;
            set => SetProperty(ref _keepFilesInCache, value);
        }

        /// <summary>Why the values were refused, or null.</summary>
        public string Error
        {
            get => _error;
            private set => SetProperty(ref _error, value);
        }

        public void Load()
        {
            CacheLocation = _cacheManager.CacheLocation;
            KeepFilesInCache = _cacheManager.KeepFilesInCache;
            Error = null;
        }

        public void Unload()
        {
        }

        /// <summary>A cache folder must be given as a full path.</summary>
        public Task<bool> ValidateModuleSettings()
        {
            Error = string.IsNullOrWhiteSpace(CacheLocation) || !System.IO.Path.IsPathRooted(CacheLocation)
                ? Localization.InstallerViewModel_CacheInvalidOrNotProvided
                : null;
            return Task.FromResult(Error == null);
        }

        /// <summary>Hands changed values to the cache manager; a folder it refuses is logged and kept out.</summary>
        public void SaveModuleSettings()
        {
            if (CacheLocation != _cacheManager.CacheLocation || KeepFilesInCache != _cacheManager.KeepFilesInCache)
            {
                var result = _cacheManager.SetCacheLocation(CacheLocation, KeepFilesInCache);
                if (result.ResultType != RequestResult.Result.CompletedSuccessfuly)
                {
                    Logger.Instance.Log(result.ToString(), ErrorLevel.Error, true);
                }
            }
            // What the cache manager holds is kept in the settings, which InstallerState reads at start.
            AppContext.Settings.AddOrUpdateSetting("CacheLocation", _cacheManager.CacheLocation);
            AppContext.Settings.AddOrUpdateSetting("KeepFilesInCache", _cacheManager.KeepFilesInCache.ToString());
        }
    }
}
