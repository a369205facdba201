using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Infrastructure.Downloads;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Cyletec.Mugen
{
    /// <summary>
    /// A release is also its own progress sink for download and install, reporting in int, uint,
    /// long and DownloadProgress units, and it raises property changes for the UI.
    /// </summary>
    public interface IRelease :
        Cyletec.NDI.Common.Models.IRelease,
        INamedEntity,
        IEulaEntity,
        IProgress<int>,             // Download File (N/I)
        IProgress<uint>,            // Install File (SWITCH)
        IProgress<long>,
        IProgress<DownloadProgress>,
        INotifyPropertyChanged
    {
        /// <summary>
        /// Sets the action directly, since the Action property below has no setter.
        /// </summary>
        void ForceAction(InstallerAction action);

        Guid Id { get; }
        
        /// <summary>
        /// Every release points to the one family that contains it.
        /// </summary>
        IFamily Family { get; }                 //Child->Parent   Only: IFamily
        ReleaseInstallationStatus Status { get; set; }
        string StatusMessage { get; set; }
        /// <summary>
        /// Downloaded is settable on its own, apart from Status.
        /// </summary>
        bool Downloaded { get; set; }
        bool InstallationRecorded { get; }
        InstallerAction Action { get; }        
        /// <summary>
        /// Install progress, reported in the same unsigned unit as IProgress&lt;uint&gt;.
        /// </summary>
        uint Progress { get; set; }
        string ProgressText { get; }
        string Size { get; }
        /// <summary>
        /// Size in bytes, while Size is the text shown to the user.
        /// </summary>
        ulong RawSize { get; }
        bool IsSDK { get; }
        string MasterableNote { get; }

#region UI Use Only
        List<Guid> CompatibilityGuidList { get; }
        /// <summary>
        /// Releases compatible with this one, resolved from CompatibilityGuidList.
        /// </summary>
        IEnumerable<IRelease> CompatibleReleases { get; }
        /// <summary>
        /// This is only used for UIs that need special temporal overrides for compatibilities. 
        /// Very odd behavior of this, as calling this will not change any behavior of this instance outside
        /// the instance with fire events
        /// </summary>
        void SetEnvironmentCompatibilities(IEnumerable<Guid> compatibilityIds);


        /// <summary>
        /// Each override flag has a reason stored next to it, which is None when nothing is
        /// overridden.
        /// </summary>
        OverrideReason CompatibilityOverrideReason { get; }
        bool IsCompatibilityOverridden { get; }
        OverrideReason DependencyOverrideReason { get; }
        bool IsDependencyOverriden { get; }
        /// <summary>
        /// Whether the release fits the current environment after any overrides.
        /// </summary>
        bool CurrentEnvironmentCompatible { get; }
#endregion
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
        IList<Cyletec.NDI.Common.Models.IExitCode> ExitCodes { get; set; }
        /// <summary>
        /// Marks releases that others depend on at run time or at install time.
        /// </summary>
        bool IsInstallationRunTimeDependency { get; }
        bool IsInstallationInstallTimeDependency { get; }
        IList<IDependency> Dependencies { get; set; }
        IList<IDependency> RuntimeDependencies { get; } 
        ISet<IRelease> AddOns { get; }
        ISet<Guid> PlatformRefs { get; }
        IEnumerable<IPlatform> Platforms { get; }
        IEnumerable<IRelease> DependencyReleases { get; }
        IEnumerable<IRelease> RuntimeDependencyReleases { get; }
        /// <summary>
        /// Includes add-on parents, so an add-on pulls in the release it extends.
        /// </summary>
        ISet<IRelease> AllDependenciesWithAddOnParents { get; }
        ISet<IFamily> AllDependenciesWithAddOnParentsByFamily { get; }
        ISet<IRelease> AllDependencies { get; }
        /// <summary>
        /// Releases that depend on this one, for example those that have to be cancelled when it is
        /// unavailable.
        /// </summary>
        ISet<IRelease> AllDependents { get; }
        ISet<IFamily> AllDependencyFamilies { get; }

        IEnumerable<Cyletec.NDI.Common.Models.IRegion> Regions { get; }
        IEnumerable<CultureInfo> Locales { get; }
        IList<ICompatibility> Compatibilities { get; set; }
        IList<Cyletec.NDI.Common.Models.IFile> Pieces { get; set; }
        IEnumerable<Cyletec.NDI.Common.Models.IMasterable> Masterable { get; }
        /// <summary>
        /// Release known only from the recorder.
        /// </summary>
        bool RecorderOnly { get; set; }
        IRelease Clone();
        /// <summary>
        /// How deep the release sits in its dependency tree, which can be used to order installs.
        /// </summary>
        int DependencyDepth { get;  }

        /// <summary>
        /// These are IDs that this release adds on to.
        /// </summary>
        ISet<Guid> AddOnToRefs { get; }

        /// <summary>
        /// The releases that this release adds on to. If the release doesn't have any parents but claims to be
        /// an add-on, this will return an empty enumerable.
        /// </summary>
        IEnumerable<IRelease> AddOnParents { get; }

        /// <summary>
        /// Returns the family of the add-on this release belongs to. Null if no parent. Returns parent
        /// even if it is not in the manifest. To get the true parent, use AddOnParents.
        /// </summary>
        IFamily AddOnParentFamily { get; }
    }
}
