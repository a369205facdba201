namespace Cyletec.Mugen
{
    /// <summary>
    /// AllRegions has the explicit value 3, so the other values must stay fixed where they are
    /// stored.
    /// </summary>
    public enum RegionType
    {
        Japan = 0,
        NorthAmerica = 1,
        Europe = 2,
        AllRegions = 3,
    }

    /// <summary>
    /// Values are explicit so that stored actions keep their meaning.
    /// </summary>
    public enum InstallerAction
    {
        NoAction = 0,
        // Other names the callers use for the same value.
        Nothing = 0,
        Unknown = 0,
        None = 0,
        Ignore = 0,
        Keep = 0,
        BestFit = 0,
        Tweak = 0,
        MasterInstalled = 0,
        MasterNotCurrent = 0,
        Update = 1,
        Dependency = 2,
        Reinstall = 3,
        Uninstall = 4,
        Rollback = 5,
        // Names of the 007 converters (IA_ prefix).
        IA_NoAction = 0,
        IA_Update = 1,
        IA_Dependency = 2,
        IA_Reinstall = 3,
        IA_Uninstall = 4
    }

    /// <summary>
    /// Only PendingInstall describes a recovery that can go ahead; the other values give why it
    /// cannot.
    /// </summary>
    public enum InstallationRecoveryState
    {
        NotAvailable = 0,
        InternalError = 1,
        ManifestMiss = 2,
        PendingInstall = 3
    }

    public enum InstallerEngineMode
    {
        none = 0,
        downloadManifest = 1,
        downloadRelease = 2,
        installRelease = 3,
        upgradeClient = 4
    }

    /// <summary>
    /// Why a compatibility or dependency check was overridden for a release.
    /// </summary>
    public enum OverrideReason
    {
        None = 0,
        UnsafeModeEnabled = 1,
        IncompatibleVersionAlreadyInstalled = 2,
        ReleaseCompatibleWithItself = 3,
        ParentIsOverridden = 4,
        Unity = 5,
        Bezel = 6,
        // Name of the 007 converters: an incompatible version is already installed elsewhere, so the upgrade is overridden.
        OR_CompatibilityUpgrade = 2
    }

    /// <summary>
    /// The value 99 for Any leaves room for new types without renumbering.
    /// </summary>
    public enum TrackingType
    {
        ReleaseInstallation = 0,
        UserContent = 1,
        Backup = 2,
        Any = 99
    }

    /// <summary>
    /// Callback forms of message and percentage progress reporting.
    /// </summary>
    public delegate void MessageReportDelegate(string message);
    public delegate void PercentageReportDelegate(int percentProgress);

    /// <summary>
    /// Chooses between removing one release and removing a whole environment.
    /// </summary>
    public enum UninstallationMode
    {
        SinglePackage,   /// A single release will be uninstalled
        EntireEnvironment                    /// The whole environment will be uninstalled
    }
}
