/*
 * Defines installer operations for one environment. It takes a source path, an install root and
 * the environment, and runs pre-install, install, post-install and uninstall steps per release,
 * each asynchronous and cancellable. It also exports, imports and loads environment metadata with
 * progress, reports path-length limits for install and temp folders, and gathers user-modified
 * files and per-release instructions.
 */
using Cyletec.NDI.Utilities;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
	public interface IInstaller
	{
		bool DoNotTrack { get; set; }

		bool DisableLongTermCaching { get; set; }

		int GetInstallationMaxPathLen(string path, IRelease release);

		int GetTempMaxPathLen(string path, IRelease release);

		/// <summary>
		/// Write-only, like EnvironmentFullPath, so callers cannot read it back through this
		/// interface.
		/// </summary>
		string SourcePath { set; }

		string InstallRoot { get; set; }

		string EnvironmentFullPath { set; }

		IEnvironmentInfo EnvironmentInfo { get; set; }

		void ExportEnvironment(FileEnvironmentExportConfiguration configuration, IProgress<int, string> progress);

		void ImportEnvironment(FileEnvironmentImportConfiguration configuration, IProgress<int, string> progress);

		void LoadEnvironmentMetadata(FileEnvironmentImportConfiguration configuration, IProgress<int, string> progress);

		Task<List<string>> SearchUserModifiedFilesAsync(IRelease release);

		Task<List<string>> GetPreInstallReleaseInstructionsAsync(IRelease release);

		Task<List<string>> GetPostInstallReleaseInstructionsAsync(IRelease release);

		Task PostInstallAsync(IRelease release, CancellationToken cancellationToken);

		Task PreInstallAsync(IRelease release, CancellationToken cancellationToken);

		Task PreUninstallAsync(IRelease release, CancellationToken cancellationToken);

		Task InstallAsync(IRelease release, CancellationToken cancellationToken);

		/// <summary>
		/// Unlike the other release steps, uninstall also takes an UninstallationMode.
		/// </summary>
		Task UninstallAsync(IRelease release, UninstallationMode mode, CancellationToken cancellationToken);

		Task DeleteInstallRootAsync(string folder, CancellationToken cancellationToken, IProgress<int, string> progress);


        void PreInstallCleanup(IRelease release);
	}
}
