using Cyletec.NDI.App;
using Cyletec.NDI.App.Utilities.TraceLog;
using Cyletec.NDI.AppStateCheckpoints;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Contains static helper methods for structured configuration settings
    /// </summary>
    public static class ConfigurationHelpers
    {
        #region Constants
        /// <summary>
        /// Indicates that the Application's manifest will be retrieved from cache. 
        /// On Mugen this will directly load the manifest file from disk. 
        /// </summary>
        public static readonly string NDI_MANIFEST_IN_CACHE_OVERRIDE = "http://ndi-cache";
        /// <summary>
        /// Configuration setting name for the path to the local installer, FOREVER.
        /// </summary>
        public static readonly string DEFAULT_CAFEX_LOCATION_SETTING = "DefaultCafexLocation";

        /// <summary>
        /// Configuration setting name for the FOREVER local installer's version.
        /// </summary>
        public static readonly string DEFAULT_CAFEX_VERSION_SETTING = "DefaultCafexVersion";
        /// <summary>
        /// Configuration setting name for the path to the local ImageUploader installer.
        /// </summary>
        public static readonly string DEFAULT_IMGUP_LOCATION_SETTING = "DefaultImageUploaderLocation";
        /// <summary>
        /// Configuration setting name for the local ImageUploader installer's version.
        /// </summary>
        public static readonly string DEFAULT_IMGUP_VERSION_SETTING = "DefaultImageUploaderVersion";

        /// <summary>
        /// Configuration setting name for the logged-in user's name (NFID).
        /// </summary>
        public static readonly string USERNAME_SETTINGNAME = "UserName";

        /// <summary>
        /// Configuration setting name for the server that was selected.
        /// </summary>
        public static readonly string SELECTEDSERVER_SETTINGNAME = "Server";

        /// <summary>
        /// Configuration setting name that specifies that the app should display
        ///  the same as the megazarf installer.
        /// </summary>
        public static readonly string LOGINMODE_SETTINGNAME = "LoginOnlyMode";

        public static readonly string AutoConnectEnabledSetting = "IsConnected";

        /// <summary>
        /// Configuration setting value that specifies that the app should display
        ///  the same as the megazarf installer.
        /// Note: currently not in use
        /// </summary>
        public static readonly string LOGINMODE_MEGAZARFINSTALL = "MegaZarfInstallMode";

        #region Cyletec 3PT Server URL
        /// <summary>
        /// Configuration setting name for Cyletec 3PT Server URL domain name end text settings.
        /// </summary>
        public static readonly string _3PTDOMAINEND_SETTINGNAME = "domainEndText";

        /// <summary>
        /// Configuration setting name for Cyletec 3PT Server URL path start text settings.
        /// </summary>
        public static readonly string _3PTPATHSTART_SETTINGNAME = "pathStartText";

        /// <summary>
        /// Cyletec 3PT Server default URL domain name.
        /// </summary>
        private static readonly string DEFAULTDOMAINEND = "developer.portal.example";

        /// <summary>
        /// Cyletec 3PT Server default URL path start text.
        /// </summary>
        private static readonly string DEFAULTPATHSTART = "/group/";

        /// <summary>
        /// Cyletec 3PT Server default URL home page path.
        /// </summary>
        private static readonly string DEFAULTPATHHOME = "/home";
        #endregion

        #region Cache Size
        /// <summary>
        /// Multiplier to add a buffer to the cache size setting.
        /// </summary>
        public const float BUFFER_MULTIPLIER = 1.2F;

        /// <summary>
        /// Default cache size when none is provided or has been cleared.
        /// This is to accommodate the platform SDKs other than Switch, which dictate
        /// the bare minimum cache size.
        /// </summary>
        // 10 GB
        public const long CACHE_DEFAULT_SIZE_BYTES = 10737418240L;

        #endregion

        #region View Visibility
        public const string InstallationViewVisibleSetting = "InstallationViewVisible";
        public const string FilterViewVisibleSetting = "FilterViewVisible";

        #endregion
        #endregion

        #region Public Methods
        /// <summary>
        /// Retrieves configuration settings and shoves into an object for future lookup.
        /// </summary>
        /// <param name="ConfigPath"></param>
        /// <param name="AppState"></param>
        public static void ReadAndSetConfiguration(string ConfigPath, ApplicationState AppState)
        {
            if (!File.Exists(ConfigPath))
                throw new ConfigurationErrorsException("ConfigPath");

            if (AppState == null)
                throw new ArgumentNullException("AppState");

            // Settings are created empty when absent, so the ContainsSetting checks below can run
            // without null checks.
            if (AppState.Settings == null)
            {
                Dictionary<string, string> settings = new Dictionary<string, string>();
                AppState.Settings = new MugenSettings(settings);
            }

            try
            {
                // Convert.ToInt32 throws FormatException on text that is not a number, and the
                // catch below only handles ConfigurationErrorsException.
                if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["InstallerExePollTimeout"]))
                {
                    Utils.WaitProcExit = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["InstallerExePollTimeout"]);
                }

                if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["InstallerUnzipCommand"]))
                {
                    Utils.UnzipToken = System.Configuration.ConfigurationManager.AppSettings["InstallerUnzipCommand"];
                }

                if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["InstallerInstallDirCommand"]))
                {
                    Utils.InstallDirToken = System.Configuration.ConfigurationManager.AppSettings["InstallerInstallDirCommand"];
                }
            }
            catch (ConfigurationErrorsException)
            {
                // keep going!
            }

            // The path is stored before the server sections are read, so it is kept even if one of
            // those reads throws.
            AppState.AppConfigPath = ConfigPath;
            // Read Server URL information from configuration file
            ReadCyletecServerDomainAndPath(ConfigPath, AppState);

            // The map always holds at least the Offline entry, so this count is never zero and the
            // mapping is always replaced.
            Dictionary<string, ServerConfiguration> locBaseMap = ReadServerConfiguration(ConfigPath);
            if (locBaseMap.Count > 0)
            {
                AppState.LocationBaseUriMapping = locBaseMap;
            }

            if (AppState.Settings.ContainsSetting(USERNAME_SETTINGNAME))
            {
                AppState.AuthenticationUserName = AppState.Settings.GetSettingValue(USERNAME_SETTINGNAME);
            }

            if (!AppState.Settings.ContainsSetting("UnsafePackageSelectionEnabled"))
            {
                AppState.Settings.AddOrUpdateSetting("UnsafePackageSelectionEnabled", "false");
            }

            // Boolean.Parse throws on any stored value other than "true" or "false" in any letter
            // case, so a hand-edited settings value stops startup here.
            AppState.UnsafePackageSelectionEnabled = Boolean.Parse(AppState.Settings.GetSettingValue("UnsafePackageSelectionEnabled"));

            if (!AppState.Settings.ContainsSetting("NetworkProxyEnabled"))
            {
                AppState.Settings.AddOrUpdateSetting("NetworkProxyEnabled", "false");
            }

            AppState.NetworkProxyEnabled = Boolean.Parse(AppState.Settings.GetSettingValue("NetworkProxyEnabled"));

            if (!AppState.Settings.ContainsSetting("RestrictCacheSize"))
            {
                AppState.Settings.AddOrUpdateSetting("RestrictCacheSize", "false");
            }

            // Create the cache size here based on the maximum of each procured minimum. 
            // Logic is complex enough that we'll just do it on the fly at boot.
            List<long> cacheSizes = new List<long>();
            // Each platform size is a maximum per environment, and the largest one sets the floor
            // for the cache; sizes that are missing or fail to parse leave their variable at zero
            // and are not added to the list.
            long currentCacheSize = 0, switchMaxSize = 0, wiiUMaxSize = 0, cyletec3dsMaxSize = 0;

            // by default, add a zero to the list so no matter what it will be a number
            cacheSizes.Add(0);

            // if there is a current cache size, do nothing - it'll be procured later.
            if (AppState.Settings.ContainsSetting("CurrentCacheSize"))
                Int64.TryParse(AppState.Settings.GetSettingValue("CurrentCacheSize"), out currentCacheSize);

            // fetch individual platform minimums
            if (AppState.Settings.ContainsSetting("SwitchMaxEnvironmentSize")
                && Int64.TryParse(AppState.Settings.GetSettingValue("SwitchMaxEnvironmentSize"), out switchMaxSize))
                cacheSizes.Add(switchMaxSize);

            if (AppState.Settings.ContainsSetting("WiiUMaxEnvironmentSize")
                && Int64.TryParse(AppState.Settings.GetSettingValue("WiiUMaxEnvironmentSize"), out wiiUMaxSize))
                cacheSizes.Add(wiiUMaxSize);

            if (AppState.Settings.ContainsSetting("Cyletec3DSMaxEnvironmentSize")
                && Int64.TryParse(AppState.Settings.GetSettingValue("Cyletec3DSMaxEnvironmentSize"), out cyletec3dsMaxSize))
                cacheSizes.Add(cyletec3dsMaxSize);

            // calculate with buffer and null checks
            long maxSize = (long)(cacheSizes.Max() * BUFFER_MULTIPLIER);

            // if the value is zero or negative, set to default
            if (maxSize <= 0)
                maxSize = CACHE_DEFAULT_SIZE_BYTES;

            // if there's no current cache size, set the current size to the max size.
            if (currentCacheSize <= 0)
                currentCacheSize = maxSize;

            // set the settings, which will be read later but also changeable
            AppState.Settings.AddOrUpdateSetting("MinimumCacheSize", maxSize.ToString());
            // An existing positive CurrentCacheSize is kept even when it is smaller than the new
            // MinimumCacheSize; only a value of zero or less, or one that is missing or
            // unparsable, is replaced.
            AppState.Settings.AddOrUpdateSetting("CurrentCacheSize", currentCacheSize.ToString());
        }

        /// <summary>
        /// Retrieves any location-to-base-URI mappings defined in the config file.
        /// </summary>
        public static Dictionary<string, ServerConfiguration> ReadServerConfiguration(string ConfigurationFilename)
        {
            if (string.IsNullOrEmpty(ConfigurationFilename) || !File.Exists(ConfigurationFilename))
            {
                throw new ArgumentException("ConfigurationFilename");
            }

            // Open the configuration file (specified by the ConfigurationFilename parameter) and retrieve the section
            // called "serverConfiguration".
            System.Configuration.Configuration exeConfiguration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
                new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = ConfigurationFilename }, System.Configuration.ConfigurationUserLevel.None);

            Dictionary<string, ServerConfiguration> result = new Dictionary<string, ServerConfiguration>();
            // Offline is added first, so a configured server named the same as Offline makes Add
            // throw ArgumentException. A duplicate name is rejected earlier, by the collection
            // key.
            result.Add(ServerConfiguration.Offline.Name, ServerConfiguration.Offline);

            // A missing or differently typed section leaves only the Offline entry in the result.
            if ((exeConfiguration == null) || (!(exeConfiguration.GetSection("serverConfiguration") is ServerConfigurationSection serverSection)))
                return result;

            foreach (ServerConfiguration serverConfiguration in serverSection.Servers)
            {
                result.Add(serverConfiguration.Name, serverConfiguration);
            }

            return result;
        }

        public static void ReadCyletecServerDomainAndPath(string ConfigurationFilename, ApplicationState state)
        {
            if (state == null)
                throw new ArgumentException("state");

            // Check the input parameter is valid or not
            if (string.IsNullOrEmpty(ConfigurationFilename) || !File.Exists(ConfigurationFilename))
                throw new ArgumentException("ConfigurationFilename");

            // Set default Cyletec 3PT Server URL text. This will be used when read for the configuration file is failed
            state.Cyletec3PTServerDomainEndText = DEFAULTDOMAINEND;
            // The defaults are written before the file is opened, so any key that is absent keeps
            // its default. The home path is never overridden from the file.
            state.Cyletec3PTServerPathStartText = DEFAULTPATHSTART;
            state.Cyletec3PTServerPathHomeText = DEFAULTPATHHOME;

            // Open the configuration file (specified by the ConfigurationFilename parameter) and retrieve the section
            // for getting Cyletec 3PT Server URL
            System.Configuration.Configuration exeConfiguration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
                new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = ConfigurationFilename }, System.Configuration.ConfigurationUserLevel.None);

            if (exeConfiguration == null)
                return;

            // for Cyletec 3PT Sever URL 
            if (exeConfiguration.GetSection("CyletecServerUrlSettings") is System.Configuration.AppSettingsSection appServerUrlSection)
            {
                // Disassemble the element which is included in the "Cyletec3Pturl" and get text value(domain and path) 
                // If error occurred, default value which is set before  are set to domain and path.
                foreach (string key in appServerUrlSection.Settings.AllKeys)
                {
                    string value = appServerUrlSection.Settings[key].Value;
                    // Keys match exactly and are case-sensitive; unknown keys in the section are
                    // ignored.
                    if (key.Equals(_3PTDOMAINEND_SETTINGNAME, StringComparison.InvariantCulture))
                        state.Cyletec3PTServerDomainEndText = value;
                    else if (key.Equals(_3PTPATHSTART_SETTINGNAME, StringComparison.InvariantCulture))
                        state.Cyletec3PTServerPathStartText = value;
                }
            }

            // for 3PT Support Bilingual Utility
            if (exeConfiguration.GetSection("dualLanguageDelimiter") is System.Configuration.AppSettingsSection appDualLanguageDelimiter)
            {
                foreach (string key in appDualLanguageDelimiter.Settings.AllKeys)
                {
                    string value = appDualLanguageDelimiter.Settings[key].Value;

                    if (string.IsNullOrEmpty(value))
                        continue;

                    // When the section has several non-empty entries, the last key in the section
                    // wins.
                    Utils.DualLanguage3PTDelimiter = value;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true if the url is a well-formed absolute URI.
        /// </summary>
        private static bool validateUrl(string url)
        {
            Uri uriResult;
            return Uri.TryCreate(url, UriKind.Absolute, out uriResult);
        }

        #endregion
    }
}
