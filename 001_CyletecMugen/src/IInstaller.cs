using Cyletec.NDI.Utilities;
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public interface IInstaller
    {
        #region Properties

        bool DisableLongTermCaching { get; set; }
        
        Guid InstallerContext { get; }

        /// <summary>
        /// The limit depends on both the environment and the release, so it has to be queried for
        /// each pair rather than cached once per installer.
        /// </summary>
        int GetInstallationMaxPathLen(IEnvironmentInfo environment, IRelease release);

        int GetTempMaxPathLen(IEnvironmentInfo environment, IRelease release);

        /// <summary>
        /// SourcePath and EnvironmentInfo are write-only, so callers cannot read back what they set
        /// through this interface.
        /// </summary>
        string SourcePath { set; }

        string InstallRoot { get; set; }

        string EnvironmentInfo { set; }

        #endregion

        #region Methods
        #region Export/Import Environment

        void ExportEnvironment(FileEnvironmentExportConfiguration configuration, IProgress<int, string> progress);

        void ImportEnvironment(FileEnvironmentImportConfiguration configuration, IProgress<int, string> progress);

        void LoadEnvironmentMetadata(FileEnvironmentImportConfiguration configuration, IProgress<int, string> progress);

        #endregion

        #region Installation

        /// <summary>
        /// Searches modified files
        /// </summary>
        Task<List<string>> SearchUserModifiedFilesAsync(IRelease release);

        /// <summary>
        /// Get pre install instructions.
        /// </summary>
        Task<List<string>> GetPreInstallReleaseInstructionsAsync(IRelease release);

        /// <summary>
        /// Get Post install instructions.
        /// </summary>
        Task<List<string>> GetPostInstallReleaseInstructionsAsync(IRelease release);

        /// <summary>
        /// Install post build.
        /// </summary>
        void PostInstall(IRelease release, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler);

        /// <summary>
        /// Install pre build via release definition.
        /// </summary>
        void PreInstall(IRelease release, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler);

        void PreUninstall(IRelease release, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler);

        /// <summary>
        /// Install specified release to default installation directory.
        /// </summary>
        void Install(IRelease release, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler);

        /// <summary>
        /// Uninstalls an Environment.
        /// </summary>
        void Uninstall(IRelease release, UninstallationMode mode, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler);

        /// <summary>
        /// Cancel takes no argument, so it applies to whatever operation the installer is currently
        /// running.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Destroys environment folders.
        /// </summary>
        void DeleteInstallRoot(string folder, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler complete);

        /// <summary>
        /// Progress and completion are reported through the handlers passed in, so callers learn of
        /// completion from the complete handler rather than from the method returning.
        /// </summary>
        void MoveInstallRoot(string src, string dest, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler complete);

        void CopyInstallRoot(string src, string dest, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler complete);

        /// <summary>
        /// Cleanup release that was already installed on the user's machine.
        /// </summary>
        void PreInstallCleanup(IRelease release);
        #endregion    
        #endregion
    }

    /// <summary>
    /// ReleaseInstallation, UserContent and Backup take the implicit values 0, 1 and 2; inserting a
    /// member before Backup renumbers every value after it.
    /// </summary>
    public enum TrackingType
    {
        ReleaseInstallation,
        UserContent,
        Backup,
        /// <summary>
        /// Any sits apart from the other members at 99, so adding new tracking kinds after Backup
        /// does not collide with it.
        /// </summary>
        Any = 99
    }

    /// <summary>
    /// Mode to determine which files/directories to keep when uninstalling
    /// </summary>
    public enum UninstallationMode
    {
        /// <summary>
        /// SinglePackage and EntireEnvironment decide which files and directories are kept when
        /// Uninstall runs.
        /// </summary>
        SinglePackage,

        EntireEnvironment
    }
}
