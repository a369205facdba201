using System.Collections.Generic;
using Cyletec.Zarf.v1;

namespace Cyletec.Mugen
{
    /// <summary>
    /// The command processor that is used by the robot installer and is pluggable
    /// </summary>
    interface ICommandProcessor
    {
        /// <summary>
        /// The core process execution command
        /// </summary>
        void Execute();

        /// <summary>
        /// Cancel all long running operations
        /// Also used as a adendum for the asynchronous Execute command
        /// </summary>
        void Cancel();

        /// <summary>
        /// The command's exit code
        /// </summary>
        int ExitCode { get; }

        /// <summary>
        /// The command's caputred error output.
        /// </summary>
        string ErrorOutputText { get; }

        /// <summary>
        /// The command's captured standard out
        /// </summary>
        string StandardOutputText { get; }
        #region properties

        /// <summary>
        /// Gets a value indicating whether succeeded.
        /// </summary>
        bool Succeeded { get; }

        /// <summary>
        /// Gets a value indicating whether cancelled.
        /// </summary>
        bool Cancelled { get; }

        /// <summary>
        /// Gets a value indicating whether executed.
        /// </summary>
         bool Executed { get; }

        /// <summary>
        /// This is used for passing information about what is being copied between the move and copy calls
        /// for the uninstall rollback commands
        /// </summary>
        Zarf1NdiRollback RollbackData { get; set; }

        /// <summary>
        /// The full qualified environment name for the instance of the installation process
        /// </summary>
        string FullEnvironmentName { get; }

        /// <summary>
        /// The tracking manager for this running installation instance
        /// </summary>
        NDIEnvironmentTrackingManager TrackingManager { get; }
        
        /// <summary>
        ///  Installer omniscience - access to the package is through the Content Item Root
        /// </summary>
        IRelease Package { get; }

        /// <summary>
        /// Gets or sets the temp dir location.
        /// </summary>
        string TempLocation { get; set; }

        /// <summary>
        /// The locations: cli/zip and files locations on disk.
        /// All local properties are sent in, and copied.
        /// </summary>
        IDictionary<ZarfContentFolderId, string> Locations { get; set; }
        #endregion

        /// <summary>
        /// An event for reporting progress to the outside world
        /// </summary>
        event InstallUtilities.MessageReportDelegate StandardOutput;

        /// <summary>
        /// An event for reporting progress to the outside world
        /// </summary>
        event InstallUtilities.MessageReportDelegate ErrorOutput;
    
        /// <summary>
        /// Allow for bubbling up percentage completed/progress of a running process.
        /// This is typically funneled into PerformProgress by the Installer and it's DoWork runner
        /// </summary>
        event InstallUtilities.PercentageReportDelegate PercentageCompleted;
    }
}
