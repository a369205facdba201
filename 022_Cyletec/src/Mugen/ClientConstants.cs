/*
 * Holds only string constants, grouped into nested static classes for setting names, telemetry
 * event names and telemetry metric names. Because these are const fields, C# copies their values
 * into each referencing assembly at compile time, so a changed value reaches other assemblies only
 * after they are rebuilt.
 */
namespace Cyletec.Mugen
{
    /// <summary>
    /// Constants shared across the client
    /// </summary>
    public static class ClientConstants
    {
        /// <summary>
        /// Names of the application settings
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
            /// <summary>
            /// The stored key differs from the member name: its text is "SelectedManifestLanguage",
            /// so code that reads the raw key must use that text rather than "ManifestLanguage".
            /// </summary>
            public const string ManifestLanguage = "SelectedManifestLanguage";
            /// <summary>
            /// Likewise, this key's text is "SelectedLanguage", not "Language".
            /// </summary>
            public const string Language = "SelectedLanguage";
            public const string UnsafePackageSelectionEnabled = "UnsafePackageSelectionEnabled";
            public const string AllPermissionsGranted = "AllPermissionsGranted";
            /// <summary>
            /// Each platform has its own size-limit key, so a new platform needs its own constant
            /// here.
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
        /// Names of the telemetry events
        /// </summary>
        public static class TelemetryEvents
        {
            public const string ReleasesSelectedInGrid = "ReleasesSelectedInGrid";
            /// <summary>
            /// This has the same text as the ApplicationSettings constant of the same name, but the
            /// two are separate constants, and editing one leaves the other unchanged.
            /// </summary>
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
        /// Names of the telemetry metrics
        /// </summary>
        public static class TelemetryMetrics
        {
            /// <summary>
            /// This is the only metric name, kept apart from the event names above.
            /// </summary>
            public const string ReleasesToInstallCount = "ReleasesToInstallCount";
        }
    }
}
