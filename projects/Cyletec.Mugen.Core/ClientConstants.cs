/*
 * Groups string names into nested static classes: keys for stored application settings, and names
 * of telemetry events and metrics. Callers use these constants so the literal text is written in
 * one place. Some names appear in more than one group with the same text, and a constant's name
 * does not always match its value.
 */
namespace Cyletec.Mugen
{
    /// <summary>
    /// Contains all of the name constants for different things.
    /// </summary>
    public static class ClientConstants
    {
        /// <summary>
        /// Setting keys. ManifestLanguage and Language are stored under keys with a Selected
        /// prefix, so the stored key differs from the constant's name.
        /// </summary>
        public static class ApplicationSettings
        {
            public const string DefaultExportEnvironmentLocation = "DefaultExportEnvironmentLocation";
            public const string ShowAppSettingsAtFirstRun = "ShowAppSettingsAtFirstRun";
            public const string ShowTelemetryOptInScreen = "ShowTelemetryOptInScreen";
            public const string ClientTelemetryEnabled = "ClientTelemetryEnabled";
            public const string NetworkProxyEnabled = "NetworkProxyEnabled";
            public const string UserName = "UserName";
            public const string Server = "Server";
            public const string ManifestLanguage = "SelectedManifestLanguage";
            public const string Language = "SelectedLanguage";
            public const string UnsafePackageSelectionEnabled = "UnsafePackageSelectionEnabled";
            public const string AllPermissionsGranted = "AllPermissionsGranted";
            /// <summary>
            /// Three size keys follow one pattern: a prefix followed by MaxEnvironmentSize.
            /// </summary>
            public const string SwitchMaxEnvironmentSize = "SwitchMaxEnvironmentSize";
            public const string WiiUMaxEnvironmentSize = "WiiUMaxEnvironmentSize";
            public const string Cyletec3DSMaxEnvironmentSize = "Cyletec3DSMaxEnvironmentSize";
            
            public const string RestrictCacheSize = "RestrictCacheSize";
            public const string CurrentCacheSize = "CurrentCacheSize";
            public const string MinimumCacheSize = "MinimumCacheSize";
            public const string CacheLocation = "CacheLocation";

            public const string KeepRunningInSystemTray = "KeepRunningInSystemTray";
        }

        /// <summary>
        /// Event names. UnsafePackageSelectionEnabled here has the same text as the setting key of
        /// that name, so the string alone does not show which group it came from.
        /// </summary>
        public static class TelemetryEvents
        {
            public const string ReleasesSelectedInGrid = "ReleasesSelectedInGrid";

            public const string UnsafePackageSelectionEnabled = "UnsafePackageSelectionEnabled";
            public const string UnsafePackageSelectionDisabled = "UnsafePackageSelectionDisabled";

            public const string DefaultCacheModified = "DefaultCacheModified";
            public const string RemoveFilesFromCache = "RemoveFilesFromCache";

            public const string UILanguageChanged = "UILanguageChanged";
            public const string ManifestLanguageChanged = "ManifestLanguageChanged";
            public const string UserNameChanged = "UserNameChanged";
            public const string ServerChanged = "ServerChanged";
        }

        /// <summary>
        /// Metric names, kept apart from the event names.
        /// </summary>
        public static class TelemetryMetrics
        {
            public const string ReleasesToInstallCount = "ReleasesToInstallCount";
        }
    }
}
