/*
 * Loads installer configuration into an IApplicationContext. Optional timeout and command tokens
 * from the running application's own AppSettings go into static Utils fields. Server entries from
 * the file at Utils.NDIGlobalConfigurationFilePath become the context's base-URI map. Defaults for
 * the proxy flag and the cache sizes are written into its Settings store. ReadAndSetConfiguration
 * drives all of this and calls ReadServerConfiguration, which opens that file as a mapped exe
 * configuration and reads a custom serverConfiguration section. That section is described by
 * ServerConfigurationSection, ServerConfigurationCollection and ServerConfiguration, whose
 * properties map XML attributes through the ConfigurationElement indexer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Collection of helpers for reading configuration info from the app.config/app.exe.config
    /// </summary>
    public static class ConfigurationHelpers
    {
        /// <summary>
        /// Multiplied with the minmum cache space to determine how much we should set aside for a cache to avoid capacity issues.
        /// </summary>
        public const float BUFFER_MULTIPLIER = 1.2f;
        /// <summary>
        /// Fallback minimum cache size, 10 × 1024³ bytes (10 GiB). It is used when no environment
        /// size yields a positive value.
        /// </summary>
        public const long CACHE_DEFAULT_SIZE_BYTES = 10737418240;

        /// <summary>
        /// Manifest cachepath that should be overridden, default to ndi-cache if it is not defined in the config file
        /// </summary>
        public static readonly string NDI_MANIFEST_IN_CACHE_OVERRIDE = "http://ndi-cache";
        public static readonly string DEFAULT_CAFEX_LOCATION_SETTING = "DefaultCafexLocation";
        public static readonly string DEFAULT_CAFEX_VERSION_SETTING = "DefaultCafexVersion";
        public static readonly string DEFAULT_IMGUP_LOCATION_SETTING = "DefaultImageUploaderLocation";
        public static readonly string DEFAULT_IMGUP_VERSION_SETTING = "DefaultImageUploaderVersion";
        public static readonly string SELECTEDSERVER_SETTINGNAME = "Server";
        public static readonly string LOGINMODE_SETTINGNAME = "LoginOnlyMode";
        public static readonly string AutoConnectEnabledSetting = "IsConnected";
        public static readonly string LOGINMODE_MEGAZARFINSTALL = "MegaZarfInstallMode";
        public static readonly string _3PTDOMAINEND_SETTINGNAME = "domainEndText";
        public static readonly string _3PTPATHSTART_SETTINGNAME = "pathStartText";
        public const string InstallationViewVisibleSetting = "InstallationViewVisible";
        public const string FilterViewVisibleSetting = "FilterViewVisible";


        /// <summary>
        /// This method retrieves the custom sections in PluginInstaller.exe which drives this plugin
        /// </summary>
        public static void ReadAndSetConfiguration(IApplicationContext appState)
        {
            // The global configuration file is checked first, so a missing file throws
            // ConfigurationErrorsException even when appState is null.
            var configPath = Utils.NDIGlobalConfigurationFilePath;
            
            if (!File.Exists(configPath))
            {
                throw new ConfigurationErrorsException("configPath");
            }

            if (appState == null)
            {
                throw new ArgumentNullException("appState");
            }

            if (appState.Settings == null)
            {
                throw new ArgumentOutOfRangeException("appState", "Settings in app state have not been initialized.");
            }

            // Reads three optional keys from the application's own AppSettings; a missing or empty
            // key leaves the current Utils value in place. A ConfigurationErrorsException is
            // swallowed, which also skips any keys after the one that failed. A non-numeric
            // timeout raises FormatException from Convert.ToInt32 out of the method.
            try
            {
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["InstallerExePollTimeout"]))
                {
                    Utils.WaitProcExit = Convert.ToInt32(ConfigurationManager.AppSettings["InstallerExePollTimeout"]);
                }

                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["InstallerUnzipCommand"]))
                {
                    Utils.UnzipToken = ConfigurationManager.AppSettings["InstallerUnzipCommand"];
                }
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["InstallerInstallDirCommand"]))
                {
                    Utils.InstallDirToken = ConfigurationManager.AppSettings["InstallerInstallDirCommand"];
                }
            }
            catch (ConfigurationErrorsException)
            { }

            // ReadServerConfiguration seeds its result with the Offline entry, so the returned map
            // always holds at least one item.
            var serverConfigs = ReadServerConfiguration(configPath);

            //NOTE: Ignore retrieving server configurations if the serverConfiguration was not specified in the config file
            if (serverConfigs.Count > 0)
            {
                appState.LocationBaseUriMapping = serverConfigs;
            }

            // The proxy flag defaults to "false" before parsing, so Boolean.Parse always receives
            // a value. A stored value other than true or false (case-insensitive) makes Parse
            // throw FormatException.
            if (!appState.Settings.ContainsSetting("NetworkProxyEnabled"))
            {
                appState.Settings.AddOrUpdateSetting("NetworkProxyEnabled", "false");
            }

            appState.NetworkProxyEnabled = Boolean.Parse(appState.Settings.GetSettingValue("NetworkProxyEnabled"));

            // RestrictCacheSize is only given a default here; this method does not read its value.
            if (!appState.Settings.ContainsSetting("RestrictCacheSize"))
            {
                appState.Settings.AddOrUpdateSetting("RestrictCacheSize", "false");
            }

            // The list starts with a 0 so Max always has an element even when no environment size
            // parses, and negative sizes never win over it.
            var cachableSize = new List<long>();
            long cacheSize = 0;
            long switchEnvironmentSize = 0;
            long wiiuEnvironmentSize = 0;
            long cyletec3dsEnvironmentSize = 0;

            cachableSize.Add(0);

            // TryParse leaves cacheSize at 0 when the stored text is not a number, and the check
            // further down turns 0 into the computed minimum.
            if (appState.Settings.ContainsSetting("CurrentCacheSize"))
            {
                Int64.TryParse(appState.Settings.GetSettingValue("CurrentCacheSize"), out cacheSize);
            }

            // Each environment size counts only when its setting exists and parses as a 64-bit
            // integer.
            if (appState.Settings.ContainsSetting("SwitchMaxEnvironmentSize") && Int64.TryParse(appState.Settings.GetSettingValue("SwitchMaxEnvironmentSize"), out switchEnvironmentSize))
            {
                cachableSize.Add(switchEnvironmentSize);
            }

            if (appState.Settings.ContainsSetting("WiiUMaxEnvironmentSize") && Int64.TryParse(appState.Settings.GetSettingValue("WiiUMaxEnvironmentSize"), out wiiuEnvironmentSize))
            {
                cachableSize.Add(wiiuEnvironmentSize);
            }

            if (appState.Settings.ContainsSetting("Cyletec3DSMaxEnvironmentSize") && Int64.TryParse(appState.Settings.GetSettingValue("Cyletec3DSMaxEnvironmentSize"), out cyletec3dsEnvironmentSize))
            {
                cachableSize.Add(cyletec3dsEnvironmentSize);
            }

            // Worked example: sizes 0, 2000 and 5000 give a Max of 5000, and 5000 × 1.2 gives a
            // 6000-byte minimum cache. The product is computed in float and then truncated toward
            // zero by the cast to long.
            long largestEnvironment = (long)((float)cachableSize.Max() * ConfigurationHelpers.BUFFER_MULTIPLIER);

            // When no environment size is set, Max is 0, so the 10 GiB default becomes the
            // minimum.
            if (largestEnvironment <= 0)
            {
                largestEnvironment = ConfigurationHelpers.CACHE_DEFAULT_SIZE_BYTES;
            }

            // A missing, unparseable or non-positive current size falls back to the minimum. A
            // positive stored size is kept even if it is smaller than the minimum.
            if (cacheSize <= 0)
            {
                cacheSize = largestEnvironment;
            }

            // Both values are rewritten on every call, so MinimumCacheSize follows the latest
            // environment settings.
            appState.Settings.AddOrUpdateSetting("MinimumCacheSize", largestEnvironment.ToString());
            appState.Settings.AddOrUpdateSetting("CurrentCacheSize", cacheSize.ToString());
        }

        /// <summary>
        /// Retrieves the server configuration listed in a specific configuration file
        /// </summary>
        /// <param name="ConfigurationFilename">Full path to the configurationfilename</param>
        /// <returns></returns>
        public static Dictionary<string, ServerConfiguration> ReadServerConfiguration(string ConfigurationFilename)
        {
            // A null, empty or nonexistent path is rejected with ArgumentException before the
            // configuration system is touched.
            if (string.IsNullOrEmpty(ConfigurationFilename) ||
                !File.Exists(ConfigurationFilename))
            {
                throw new ArgumentException("ConfigurationFilename");
            }

            var file_map = new ExeConfigurationFileMap { ExeConfigFilename = ConfigurationFilename };

            // Opens the file as a standalone exe configuration, independent of the running
            // application's own config.
            var config = ConfigurationManager.OpenMappedExeConfiguration(file_map, ConfigurationUserLevel.None);
            var serverConfigs = new Dictionary<String, ServerConfiguration>();
            // The Offline entry goes in first, keyed by its localized name. Dictionary.Add throws
            // ArgumentException if a configured server reuses that name or if two servers share a
            // name.
            serverConfigs.Add(ServerConfiguration.Offline.Name, ServerConfiguration.Offline);

            if (null != config)
            {
                // The as cast yields null when the section is absent or of another type, which
                // leaves only the Offline entry.
                var serverConfiguration = config.GetSection("serverConfiguration") as ServerConfigurationSection;

                if (null != serverConfiguration)
                {
                    foreach (ServerConfiguration server in serverConfiguration.Servers)
                    {
                        serverConfigs.Add(server.Name, server);
                    }
                }
            }

            return serverConfigs;
        }
    }

    /// <summary>
    /// Binds the serverConfiguration section; its servers child element is read as a
    /// ServerConfigurationCollection.
    /// </summary>
    public class ServerConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("servers")]
        [ConfigurationCollection(typeof(ServerConfigurationCollection))]
        public ServerConfigurationCollection Servers
        {
            get
            {
                return (ServerConfigurationCollection)base["servers"];
            }
            set
            {
                base["servers"] = value;
            }
        }
    }

    /// <summary>
    /// Collection of server elements keyed by Name; the configuration system calls CreateNewElement
    /// for each child element it parses.
    /// </summary>
    public class ServerConfigurationCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ServerConfiguration();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            return ((ServerConfiguration)element).Name;
        }
    }

    public class ServerConfiguration : ConfigurationElement
    {
        /// <summary>
        /// Built in code rather than read from the file. It points at the cache manifest override
        /// URI with Offline authentication, and ReadServerConfiguration adds it to every result.
        /// </summary>
        public static readonly ServerConfiguration Offline = new ServerConfiguration() { Name = Localization.InstallerDesktopView_UseCachedManifest, Uri = new Uri(ConfigurationHelpers.NDI_MANIFEST_IN_CACHE_OVERRIDE), AuthenticationMode = AuthenticationMode.Offline };

        /// <summary>
        /// A second code-built entry, pointing at the loopback host with Unknown authentication.
        /// </summary>
        public static readonly ServerConfiguration InMemory = new ServerConfiguration() { Name = "InMemoryServer", Uri = new Uri("http://127.0.0.1"), AuthenticationMode = AuthenticationMode.Unknown };

        [ConfigurationProperty("name")]
        public string Name
        {
            get
            {
                return (string)base["name"];
            }
            set
            {
                base["name"] = value;
            }
        }

        [ConfigurationProperty("uri")]
        public Uri Uri
        {
            get
            {
                return (Uri)base["uri"];
            }
            set
            {
                base["uri"] = value;
            }
        }

        [ConfigurationProperty("authenticationMode")]
        public AuthenticationMode AuthenticationMode
        {
            get
            {
                return (AuthenticationMode)base["authenticationMode"];
            }
            set
            {
                base["authenticationMode"] = value;
            }
        }

        /// <summary>
        /// Optional attribute; when it is absent, the getter returns false.
        /// </summary>
        [ConfigurationProperty("selectLatestSdk", DefaultValue = false, IsRequired = false)]
        public bool SelectLatestSdk
        {
            get
            {
                return (bool)base["selectLatestSdk"];
            }
            set
            {
                base["selectLatestSdk"] = value;
            }
        }
    }
}
