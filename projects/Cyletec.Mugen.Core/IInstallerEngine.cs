using Cyletec.NDI.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Core installer engine contract covering environment setup, path checks, download, precheck,
    /// install and recovery of releases.
    /// </summary>
    public interface IInstallerEngine
    {
        /// <summary>
        /// Takes over the internal state of another engine so a replacement engine can continue
        /// from where the ancestor stopped.
        /// </summary>
        void CopyInternalState(IInstallerEngine ancestor);

        /// <summary>
        /// Useful to remove caching for PMI (Partner Managed Installations)
        /// </summary>
        bool DisableLongTermCaching { get; set; }
        IServerInfo Server { get; }
        bool IsAuthenticated { get; set; }

        CultureInfo CurrentCulture { get; set; }

        /// <summary>
        /// Progress reports carry an integer and a message together; the token lets a long import
        /// stop early.
        /// </summary>
        Task<FileEnvironmentImportConfiguration> LoadEnvironmentDistributionMetadataAsync(UserDefinedEnviromentImportConfiguration configuration, IProgress<int, string> progress, CancellationToken token);
        Task<FileEnvironmentExportConfiguration> ExportEnvironmentAsync(UserDefinedEnvironmentExportConfiguration configuration, IProgress<int, string> progress = null, CancellationToken token = default);
        Task<List<string>> FindUserModifiedFilesAsync(IRelease release);

        // SDK Selection
        void CancelDependentPackagesToInstall(IRelease unavailableDependencyPackage);
        /// <summary>
        /// The overload taking a name, root and SDKs builds a new environment object, while the
        /// overload taking an environment reports success as a bool.
        /// </summary>
        IEnvironmentInfo CreateEnvironment(string environmentName, string installRoot, IEnumerable<IRelease> sdks);
        bool CreateEnvironment(IEnvironmentInfo environment);
        RequestResult UpdateEnvironment(IEnvironmentInfo updatedEnvironment);
        RequestResult SetEnvironment(IEnvironmentInfo environment);

        //Path overflow functions
        RequestResult CheckMaxPathOverflowInInstallationList();
        /// <summary>
        /// Checks whether any package in the given list would exceed the maximum path length when
        /// placed under the given path.
        /// </summary>
        RequestResult CheckMaxPathOverflowInPackageList(string path, IEnumerable<IRelease> PackageList);
        RequestResult CheckPackagePathsForNewEnvironment(IEnvironmentInfo environment);

        IEnvironmentInfo GetCurrentEnvironment();
        UserDefinedEnvironmentExportConfiguration ExportEnvironmentConfiguration { get; set; }

        //Space required and other hardware requirements
        InstallationSpaceRequirements GetSpaceRequired();



        /// <summary>
        /// Prechecks, post install and download each take an optional token, so callers may omit
        /// it.
        /// </summary>
        Task RunReleasePrechecksAsync(CancellationToken cancellationToken = default);
        Task RunReleasePostInstallAsync(CancellationToken cancellationToken = default);
        Task DownloadUserSelectedReleasesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// The manifest or recorder the engine currently works against.
        /// </summary>
        IMugenContext ActiveContext { get; }
        /// <summary>
        /// Unsigned, so a negative count of parallel downloads cannot be set.
        /// </summary>
        uint ConcurrentDownloads { get; set; }
        bool RequireDependencyValidation { get; set; }
        /// <summary>
        /// Both sequences give the order releases are installed in, one grouped by family and one
        /// per release.
        /// </summary>
        List<IFamily> InstallationSequenceByFamily { get; }
        List<IRelease> InstallationSequence { get; }

        /// <summary>
        /// Returns the installation state of the installer.
        /// </summary>
        /// <returns>Returns true if any of the releases have been downloaded/attempted a install, false otherwise.</returns>
        bool IsInstallationInCache();

        ///<summary>
        ///Installs the desired zarf to the desired location. For use with GUI installer.
        ///</summary>
        Task InstallOneZarfAsync(string zarfLocation, string folderLocation);
        /// <summary>
        /// Overload that reports text messages and percentages through separate progress channels.
        /// </summary>
        Task InstallOneZarfAsync(string zarfLocation, string folderLocation, IProgress<string> progressMessage, IProgress<int> progressPercent);

        Task RunPreInstallationTasks(CancellationToken cancellationToken);

        /// <summary>
        /// Pass true to skip the pre-installation tasks when they have already been run through
        /// RunPreInstallationTasks.
        /// </summary>
        Task RunAsync(bool skipPreInstallationTasks = false, CancellationToken cancellationToken = default);

        #region Recovery Operations

        /// <summary>
        /// Determines if there is a sufficient state to perform a recovery.
        /// </summary>
        bool IsRecoveryPossible();

        /// <summary>
        /// This sets the installation in a state to be recovered by RunRecoveryAsync();
        /// </summary>
        InstallationRecoveryState TrySetRecovery(out string message);

        /// <summary>
        /// This will remove any states of recovery from the internal state and FamilyInstall.Config
        /// </summary>
        void PurgeRecovery();

        /// <summary>
        /// Determines that a recovery state has been set for the internal state.
        /// </summary>
        bool IsInstallationSetForRecovery();

        /// <summary>
        /// New implementation for Environment Creation/Manipulation 
        /// </summary>
        void SetEnvironmentForReinstallation(IEnvironmentInfo environment);

        #endregion
    }
}
