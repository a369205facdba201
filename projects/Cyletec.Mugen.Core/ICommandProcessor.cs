/*
 * Describes a command that Execute runs, with exit code, captured output text and the Succeeded,
 * Cancelled and Executed flags describing the outcome. It carries the package, the tracking
 * manager, settable temp and content-folder locations and rollback data, and raises events for
 * output and percentage progress.
 */
using Cyletec.Zarf.v1;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
	public interface ICommandProcessor
	{
		void Execute();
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
