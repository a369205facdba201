using System;
using System.Collections.Generic;
using System.Globalization;
using Cyletec.NDI.Common.Models;
using IExitCode = Cyletec.NDI.Common.Models.IExitCode;
using IRegion = Cyletec.NDI.Common.Models.IRegion;

namespace Cyletec.Mugen {
    /// <summary>
    /// A release of a family with download, install and compatibility state.
    /// </summary>
    public interface IRelease : NDI.Common.Models.IRelease, IEulaEntity {
        Guid Id { get; }

        IFamily Family { get; }

        // Tracking the status of the installation
        ReleaseInstallationStatus Status { get; set; }
        /// <summary>
        /// Text that goes with Status, such as the reason for a failure.
        /// </summary>
        string StatusMessage { get; set; }
        
        // These fields will be calculated
        bool Downloaded { get; set; }
        /// <summary>
        /// Derived from the recorder, so there is no setter.
        /// </summary>
        bool InstallationRecorded { get; }

        InstallerAction Action { get; }

        // These fields relate to downloading / installation status
        uint Progress { get; set; }
        long BytesTransferred { get; set; }
        /// <summary>
        /// With updateProgress true, Progress is also recalculated from the new byte count.
        /// </summary>
        void AddBytesTransferred(long bytes, bool updateProgress = true);
        long TotalSizeInBytesToDownload { get; set; }
        /// <summary>
        /// Size is for display; RawSize holds the byte count.
        /// </summary>
        string Size { get; }
        ulong RawSize { get; }

        bool IsSDK { get; }

        // Markup to indicate if a piece of content is masterable or not
        string MasterableNote { get; }

        /// <summary>
        /// The list of all compatibilities in a form suitable for serialization in the manifest. This list
        /// will never include the release's own guid, so that the release isn't "compatible with itself".
        /// Setting this list will also set the release's own guid, so should always be done through the other
        /// compatibility mechanisms that are provided. The catalog upload process does not use this property.
        /// </summary>
        List<Guid> CompatibilityGuidList { get; }
        
        // Proxy for the Compatibilities, loading this list shouldn't load the parent release.
        IEnumerable<IRelease> CompatibleReleases { get; }

        /// <summary>
        /// Removes all current compatibilities, including the release's own guid, from the compatibility list
        /// and applies new compatibility ids from the given enumerable. IDs that are the same as the release's own ID
        /// or are invalid are ignored.
        /// </summary>
        /// <param name="compatibilityIds"></param>
        void SetEnvironmentCompatibilities(IEnumerable<Guid> compatibilityIds);

        // Override reason overall (not per compatibility specified above)
        OverrideReason CompatibilityOverrideReason { get; }
        /// <summary>
        /// When true, CompatibilityOverrideReason says why.
        /// </summary>
        bool IsCompatibilityOverridden { get;}

        // If any dependency is overridden this is set to the reason it was overridden.
        OverrideReason DependencyOverrideReason { get; }
        /// <summary>
        /// When true, DependencyOverrideReason holds the reason of an overridden dependency.
        /// </summary>
        bool IsDependencyOverriden { get; }

        bool CurrentEnvironmentCompatible { get; }

        string Name { get; set; }
        string DisplayName { get; }
        string DisplayVersion { get; }
        string Description { get; set; }
        string EULA { get; set; }
        string Version { get; set; }

        string Installcmd { get; set; }
        string Uninstallcmd { get; set; }

        bool DefaultSelection { get; set; }
        string DetailsUrl { get; set; }

        IList<IExitCode> ExitCodes { get; set; }

        bool IsInstallationRunTimeDependency { get; }
        bool IsInstallationInstallTimeDependency { get; }
        IList<IDependency> Dependencies { get; set; }
        /// <summary>
        /// Dependencies is settable while RuntimeDependencies is derived from it.
        /// </summary>
        IList<IDependency> RuntimeDependencies { get; }
        /// <summary>
        /// AddOns is a set, so each add-on release appears once.
        /// </summary>
        ISet<IRelease> AddOns { get; }

        ISet<Guid> PlatformRefs { get; }
        IEnumerable<IPlatform> Platforms { get; }

        // Load the dependency release objects linked to the dependencies
        IEnumerable<IRelease> DependencyReleases { get; }
        IEnumerable<IRelease> RuntimeDependencyReleases { get; }

        /// <summary>
        /// These sets also take in the parents of add-ons, which the plain AllDependencies sets
        /// leave out.
        /// </summary>
        ISet<IRelease> AllDependenciesWithAddOnParents { get; }
        ISet<IFamily> AllDependenciesWithAddOnParentsByFamily { get; }

        ISet<IRelease> AllDependencies { get; }
        ISet<IFamily> AllDependencyFamilies { get; }

        IEnumerable<IRegion> Regions { get; }
        IEnumerable<CultureInfo> Locales { get; }

        IList<ICompatibility> Compatibilities { get; set; }
        IList<IFile> Pieces { get; set; }
        IEnumerable<IMasterable> Masterable { get; }
        bool RecorderOnly { get; set; }

        IRelease Clone();

        /// <summary>
        /// Depth in the dependency tree, so releases can be ordered with dependencies first.
        /// </summary>
        int DependencyDepth { get; }
        ISet<Guid> AddOnToRefs { get; }
        IEnumerable<IRelease> AddOnParents { get; }
        IFamily AddOnParentFamily { get; }
    }

    /// <summary>
    /// Progress callbacks get a percentage as an int.
    /// </summary>
    public delegate void PercentageReportDelegate(int percentProgress);
    public delegate void MessageReportDelegate(string message);

    /// <summary>
    /// AllRegions goes beyond the named regions and covers all of them.
    /// </summary>
    public enum RegionType
    {
        Japan,
        NorthAmerica,
        Europe,
        AllRegions
    }

    /// <summary>
    /// What the installer will do with a release; Dependency marks one brought in by another
    /// release.
    /// </summary>
    public enum InstallerAction
    {
        NoAction,
        Update,
        Dependency,
        Reinstall,
        Uninstall,
        Rollback,
    }

    public enum InstallationNamingErrorType
    {
        None,
        Name,
        Root
    }

    /// <summary>
    /// Members are grouped by phase; each phase has its start, success and failure values.
    /// </summary>
    public enum ReleaseInstallationStatus
    {
        None,

        // When dependencies are being resolved
        Waiting,
        /// <summary>
        /// A release can be cancelled while it waits on dependencies.
        /// </summary>
        Cancelled,

        // Any state related to downloading (start / success / failure)
        Downloading,
        Downloaded,
        DownloadFailed,

        // Any state related to pre-installation checking
        Precheck,
        PrecheckFailed,
        Prechecked,

        // Any state related to the installation (start / success / failure)
        Installing,
        Installed,
        InstallationFailed,

        // Any state related to the post-install checking
        PostInstall,
        PostInstallionFailed,

        Uninstalling,
        Uninstalled,
        UninstallFailed,
        /// <summary>
        /// Rollback has only an in-progress value; no success or failure value follows it.
        /// </summary>
        RollingBack,
    }

    /// <summary>
    /// Why a compatibility or dependency check was bypassed; None means no bypass.
    /// </summary>
    public enum OverrideReason
    {
        None,
        UnsafeModeEnabled,
        IncompatibleVersionAlreadyInstalled,
        /// <summary>
        /// Matches the rule that a release's own Guid is kept out of CompatibilityGuidList.
        /// </summary>
        ReleaseCompatibleWithItself,
        ParentIsOverridden,
    }
}
