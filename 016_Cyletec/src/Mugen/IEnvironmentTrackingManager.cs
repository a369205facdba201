using System.Collections.Generic;
using System.Threading;
using Cyletec.Zarf.v1;

namespace Cyletec.Mugen
{
    /// <summary>
    /// An interface for a manager that handles environment state recovery and rollback operations.
    /// </summary>
    public interface IEnvironmentTrackingManager
    {
        /// <summary>
        /// Gets the path to the environment info file.
        /// </summary>
        string EnvironmentInfo { get; }

        /// <summary>
        /// Gets the full, computed name of the environment.
        /// </summary>
        string FullEnvironmentName { get; }

        #region Public Methods

        /// <summary>
        /// Tries to delete files from the disc based off the given rollback.
        /// </summary>
        /// <param name="rollback">The rollback used as a guide to undo the required files.</param>
        /// <param name="releaseUninstalled">The release that has already been installed to the environment.</param>
        /// <param name="failedRecover">A list of all the files that the recovery process failed on.</param>
        /// <param name="token">A token used to cancel this operation early.</param>
        /// <param name="ignoreErrors">
        /// A value indicating whether or not the recovery process should stop if an error occurs.
        /// If true, errors will be ignored. If false, the method will stop and return false.
        /// </param>
        /// <param name="percentageCompleted">A Action th percentage of files recovered</param>
        /// <returns>A value indicating success or failure.</returns>
        bool TryDeleteFiles(
            Zarf1NdiRollback rollback,
            IRelease releaseUninstalled,
            out IList<string> failedRecover,
            CancellationToken token,
            bool ignoreErrors = false,
            InstallUtilities.PercentageReportDelegate percentageCompleted = null);

        /// <summary>
        /// Tries to rollback files on the disc based off the given rollback.
        /// </summary>
        /// <param name="rollback">The rollback used as a guide to undo the required files.</param>
        /// <param name="releaseUninstalled">The release that is being installed to the environment.</param>
        /// <param name="deleteFileIfRollbackTrackerIsEmpty">
        /// A value indicating whether or not the rollback should remove the given file's containing folder on tracking manager up date failure.
        /// </param>
        /// <param name="failedRecover">A list of files that the rollback could not recover.</param>
        /// <param name="token">A token used to cancel this operation early.</param>
        /// <param name="ignoreErrors">
        /// A value indicating whether or not the recovery process should stop if an error occurs.
        /// If true, errors will be ignored. If false, the method will stop and return false.
        /// </param>
        /// <param name="percentageCompleted">A Action th percentage of files recovered</param>
        /// <returns>A value indicating whether or not the operation succeeded.</returns>
        bool TryRollbackFiles(
            Zarf1NdiRollback rollback,
            IRelease releaseUninstalled,
            bool deleteFileIfRollbackTrackerIsEmpty,
            out IList<string> failedRecover,
            CancellationToken token,
            bool ignoreErrors = false,
            InstallUtilities.PercentageReportDelegate percentageCompleted = null);

        /// <summary>
        /// Create a pre-install recovery/restore tracker for the release to be installed to help install 
        /// and uninstall files.
        /// </summary>
        /// <param name="rollback">The rollback to mark the files as new and modified.</param>
        /// <param name="releaseToBeInstalled">The release to be installed to the environment.</param>
        void CreatePreInstallRecovery(Zarf1NdiRollback rollback, IRelease releaseToBeInstalled);

        /// <summary>
        /// Backup files/set restore point so installer can recover the previous install and revert
        /// environment.
        /// </summary>
        /// <param name="releaseToBeInstalledZarfs">A collection of zarfs to be installed.</param>
        /// <param name="releaseToBeInstalled">The release to the be installed to the environment.</param>
        /// <param name="previousReleaseInstalled">The released currently installed on the environment.</param>
        void PrepareEnvironmentForReleaseUpdate(IList<Zarf.v1.Zarf> releaseToBeInstalledZarfs, IRelease releaseToBeInstalled, IRelease previousReleaseInstalled);

        /// <summary>
        /// Updates the file tracking manager to ensure it reflects the real state of the SDK.
        /// </summary>
        /// <param name="rollback">The rollback to use as a guide for updating the file tracking manager.</param>
        /// <param name="releaseInstalled">The release that is installed in the environment.</param>
        /// <param name="failedFiles">A list of files that could not be updated.</param>
        /// <returns>A value indicating success or failure.</returns>
        bool TryUpdatePostInstallRecovery(Zarf1NdiRollback rollback, IRelease releaseInstalled, out List<string> failedFiles);

        #endregion
    }
}
