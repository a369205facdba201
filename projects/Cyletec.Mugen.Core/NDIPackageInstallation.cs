/*
 * Declares shared installer types: handlers for error and update events, a result pairing a
 * request outcome with a release, the progress states of a release, and installer step-state
 * values.
 */
using Ionic.Zip;
using Cyletec.NDI.Connectivity;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    public delegate void InstallerErrorEventHandler(object sender, InstallerErrorEventArgs args);
    public delegate void InstallerUpdateEventHandler(object sender, InstallerUpdateEventArgs args);
    
    public interface IInstallerExecutionResult
    {
        RequestResult Result { get; }
        
        IRelease Package { get; }
    }

    /// <summary>
    /// Each member has an explicit number, so its value does not depend on declaration order.
    /// </summary>
    public enum ReleaseProgressIndicator
    {
        None = 0,
        Waiting = 1,
        Downloading = 2,
        Precheck = 3,
        PrecheckCompleted = 4,
        Installing = 5,
        Uninstalling = 6,
        InstallCompleted = 7,
        PostInstall = 8,
        PostInstallCompleted = 9,
        PostInstallFailed = 10,
        UninstallCompleted = 11,
        DownloadFailed = 12,
        DownloadCompleted = 13,
        InstallFailed = 14,
        PrecheckFailed = 15,
        UninstallFailed = 16,
        Cancelled = 17,
        RollingBack = 18,
        ExportCompleted = 19
    }

    /// <summary>
    /// The values are distinct powers of two, so they can be combined bitwise; for example,
    /// CanCancel | CanGoForward is 5.
    /// </summary>
    public enum InstallerStepState
    {
        CanCancel = 1,
        CanGoBack = 2,
        CanGoForward = 4,
        WaitingCompletion = 8
    }
}
