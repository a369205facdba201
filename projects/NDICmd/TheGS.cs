/*
 * Holds the command-line program's global settings, ordered for JSON by each property's Order
 * value, and also serves as its cache manager. The constructor fills in defaults; CacheLocation
 * resolves the download cache from an explicit path, then a stored setting, then a folder under
 * the application data directory. SetCacheLocation stores the new path before creating and
 * checking the directory.
 */
using System;
using System.IO;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using Newtonsoft.Json;

namespace Cyletec.DevInterface.CommandLineApp
{
    public sealed class TheGS : IGlobalAppState, ICacheManager
    {
        /// <summary>
        /// Last fallback of CacheLocation: a "Cache" folder under the NDI application data folder.
        /// </summary>
        private static readonly string DefaultCachePath = Path.Combine(Cyletec.Mugen.Utils.NDIApplicationDataFolder, "Cache");
        private readonly IMugenSettings _settings;

        public TheGS(IMugenSettings settings)
        {
            _settings = settings;
            SecondsBeforeTimeout = 150;
            KeepFilesInCache = true;
            Login = new gsLoginSelector();
            DefaultEnvironment = new gsEnvironmentSelector();
            DefaultDevkit = new gsDevkitSelector();
            RemoveGlobalsAfterLastEnv = true;

        }

        [JsonProperty(Order = 0)]
        public int SchemaVersion 
        { 
            get => 1;
            // Reads always return 1, so any assignment other than 1, such as a JSON value of 2,
            // throws.
            set
            {
                if (value != SchemaVersion)
                {
                    throw new ApplicationException("SchemaVersion is not allowed to be set to anything other than 1 in this version of NDICmd.");
                }
            }
        }

        [JsonProperty(Order = 1)]
        public int SecondsBeforeTimeout { get; set; }

        [JsonProperty(Order = 10)]
        public gsLoginSelector Login { get; set; }

        [JsonProperty(Order = 11)]
        public bool RemoveGlobalsAfterLastEnv { get; set; }

        [JsonProperty(Order = 12)]
        public bool StopOnFirstInstallFailure { get; set; }

        [JsonProperty(Order = 20)]
        public string? DownloadCachePath { get; set; }

        [JsonIgnore]
        public string CacheLocation
        {
            // First non-null wins: with no DownloadCachePath and no stored setting,
            // DefaultCachePath is returned.
            get => DownloadCachePath ?? _settings.GetSettingValue<string>(InstallerState.CACHELOCATION_SETTINGNAME)
                ?? DefaultCachePath;
            // Assigned values are discarded; the path changes only through DownloadCachePath, for
            // example via SetCacheLocation.
            set
            {
            }
        }

        // True keeps the cache around after we download, false deletes the files after
        // downloading them.
        public bool KeepFilesInCache { get; set; }

        /// <summary>
        /// The ignored flags below hold run-time state only and are not written to JSON.
        /// </summary>
        [JsonIgnore]
        public bool InteractiveMode { get; set; }

        [JsonIgnore]
        public bool QuietMode { get; set; }

        [JsonIgnore]
        public bool UseDataLocale { get; set; }

        [JsonIgnore]
        public bool HelpCmdSaysStop { get; set; }

        [JsonProperty(Order = 30)]
        public gsEnvironmentSelector DefaultEnvironment { get; set; }

        [JsonProperty(Order = 40)]
        public gsDevkitSelector DefaultDevkit { get; set; }

        public RequestResult SetCacheLocation(string location, bool keepFilesInCache, bool bOverrideWriteCheck = false)
        {
            KeepFilesInCache = keepFilesInCache;
            // Set before the write check, so a PermissionError result still leaves the new path
            // and flag in place.
            DownloadCachePath = location;

            FileSystemUtils.SafeDirectoryCreate(location);
            if (!bOverrideWriteCheck )
            {
                // The check uses an absolute path with trailing separators removed, while
                // DownloadCachePath keeps the caller's text.
                location = Path.GetFullPath(location);
                location = location.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                if (FileSystemUtils.IsDirectoryReadOnly(location))
                {
                    return new RequestResult(string.Format(Localization.InstallerModel_ReadOnlyCacheLocation, location),
                        RequestResult.Result.PermissionError);
                }
            }
            return RequestResult.Success;
        }

    }
}
