/*
 * Declares a cancellable command runner. A caller calls Execute and then reads the exit code, the
 * captured standard and error text, and the succeeded, cancelled and executed flags. Output text
 * and percentage progress are reported through three events. Rollback data, the temporary location
 * and the content-folder paths are settable.
 */
using System.Collections.Generic;
using Cyletec.Zarf.v1;

namespace Cyletec.Mugen
{
    public interface ICommandProcessor
    {
        void Execute();
        void Cancel();

        int ExitCode { get; }
        string ErrorOutputText { get; }

        string StandardOutputText { get; }

        bool Succeeded { get; }
        bool Cancelled { get; }
        bool Executed { get; }

        Zarf1NdiRollback RollbackData { get; set; }
        string FullEnvironmentName { get; }
        IEnvironmentTrackingManager TrackingManager { get; }
        IRelease Package { get; }

        string TempLocation { get; set; }

        IDictionary<ZarfContentFolderId, string> Locations { get; set; }

        event InstallUtilities.MessageReportDelegate StandardOutput;
        event InstallUtilities.MessageReportDelegate ErrorOutput;
        event InstallUtilities.PercentageReportDelegate PercentageCompleted;
    }
}
