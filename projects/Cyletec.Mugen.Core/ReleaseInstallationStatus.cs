using Cyletec.NDI.Infrastructure.Downloads;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Members have no explicit values, so moving them changes the numbers they map to.
    /// </summary>
    public enum ReleaseInstallationStatus
    {
        /// <summary>
        /// Release has not been downloaded
        /// </summary>
        None,
        /// <summary>
        /// Release is queued for installation.
        /// </summary>
        Waiting,
        /// <summary>
        /// The release has been cancelled for installation.
        /// </summary>
        Cancelled,
        /// <summary>
        /// The release is being downloaded.
        /// </summary>
        Downloading,
        /// <summary>
        /// The release has been downloaded with a result of errors.
        /// </summary>
        DownloadFailed,
        /// <summary>
        /// The installation is currently being validated for possible installation errors.
        /// </summary>
        Precheck,
        /// <summary>
        /// The installation has not been validated for possible installation errors.
        /// </summary>
        PrecheckFailed,
        /// <summary>
        /// Validation has passed and the release may go on to install.
        /// </summary>
        Prechecked,
        /// <summary>
        /// The release is being installed.
        /// </summary>
        Installing,
        /// <summary>
        /// The release has successfully been installed.
        /// </summary>
        Installed,
        /// <summary>
        /// The release has failed to be installed at some moment.
        /// </summary>
        InstallationFailed,
        /// <summary>
        /// The post-install step is running, followed by the state for its failure.
        /// </summary>
        PostInstall,
        PostInstallionFailed,
        /// <summary>
        /// States for uninstalling a release and for a failed uninstall.
        /// </summary>
        Uninstalling,
        UninstallFailed,
        /// <summary>
        /// The installation for the release is being rolled back to the previous state before 
        /// the release had been installed or updated.
        /// </summary>
        RollingBack,
        /// <summary>
        /// The installation has been fully completed.
        /// </summary>
        Completed,
        // Name other files use for the same status.
        InstallationCanceled = Cancelled
    }

}
