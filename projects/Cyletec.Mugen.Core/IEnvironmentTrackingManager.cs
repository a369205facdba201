/*
 * Handles recovery data for the files of an environment's releases. Recovery is created before a
 * release is installed, updated after, and used to roll files back or delete them. Failed paths
 * come back through out lists. Delete and rollback both take a cancellation token, an
 * ignore-errors switch and a percentage callback. CreateInstance builds managers for an
 * environment or for one component path.
 */
using Cyletec.Zarf.v1;
using System.Collections.Generic;
using System.Threading;

namespace Cyletec.Mugen
{
    public interface IEnvironmentTrackingManager
	{
		IEnvironmentInfo EnvironmentInfo { get; }

		string FullEnvironmentName { get; }

		bool TryDeleteFiles(Zarf1NdiRollback rollback, IRelease releaseUninstalled, out IList<string> failedRecover, CancellationToken token, bool ignoreErrors = false, InstallUtilities.PercentageReportDelegate percentageCompleted = null);

		/// <summary>
		/// Compared with TryDeleteFiles, deleteFileIfRollbackTrackerIsEmpty is the one extra
		/// switch.
		/// </summary>
		bool TryRollbackFiles(Zarf1NdiRollback rollback, IRelease releaseUninstalled, bool deleteFileIfRollbackTrackerIsEmpty, out IList<string> failedRecover, CancellationToken token, bool ignoreErrors = false, InstallUtilities.PercentageReportDelegate percentageCompleted = null);

		void CreatePreInstallRecovery(Zarf1NdiRollback rollback, IRelease releaseToBeInstalled);

		void PrepareEnvironmentForReleaseUpdate(IList<Zarf.v1.Zarf> releaseToBeInstalledZarfs,
					IRelease releaseToBeInstalled, IRelease previousReleaseInstalled);

		bool TryUpdatePostInstallRecovery(Zarf1NdiRollback rollback, IRelease releaseInstalled, out List<string> failedFiles);

		IEnvironmentTrackingManager CreateInstance(IEnvironmentInfo envInfo);

		IEnvironmentTrackingManager CreateInstanceForNDIComponent(string componentPath);
	}
}
