/*
 * Defines whole-environment operations: deleting, finding, moving, importing and associating an
 * environment with a path. These sit beside index upkeep and cleanup of orphaned tracking folders
 * and environments. Name and location validation comes in synchronous and asynchronous forms, each
 * with an export-mode switch.
 */
using Cyletec.NDI.Utilities;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
	public interface IEnvironmentService
	{
		Task DeleteEnvironmentAsync(IEnvironmentInfo environment, CancellationToken cancellationToken = default, IProgress<int, string> progress = null);

		Task<IEnumerable<string>> FindEnvironmentAsync(IEnvironmentInfo environment, string searchPath, CancellationToken cancellationToken);

		/// <summary>
		/// Returns an int rather than a flag, unlike the single-environment
		/// DeleteOrphanedEnvironment below.
		/// </summary>
		int DeleteOrphanedTrackingFolders();

		void DeleteOrphanedEnvironment(IEnvironmentInfo environment);

		Task MoveEnvironmentAsync(IEnvironmentInfo environment, string destinationRoot, CancellationToken cancellationToken, IProgress<int> progress = null);

		bool AssociateEnvironment(IEnvironmentInfo environment, string environmentPath);

		bool IsIndexed(string environmentPath);

		IEnvironmentInfo SynchronizeIndexedEnvironment(IEnvironmentInfo environment);

		/// <summary>
		/// Needs the context as well as the path, and answers with an EnvironmentImportState rather
		/// than a bool.
		/// </summary>
		EnvironmentImportState CanImportEnvironment(IMugenContext context, string environmentPath);

		IEnvironmentInfo ImportEnvironment(string environmentPath);

		bool IsRecorded(string environmentPath);

		bool SaveEnvironmentIndex(IEnvironmentInfo environment);

        /// <summary>
        /// Only a bool, while the validators below return a NamingValidationResult.
        /// </summary>
        bool IsNewEnvironmentNameValid(string root, string name);

        Task<NamingValidationResult> ValidateNewEnvironmentNamingAsync(string root, string name, bool exportMode = false);

        Task<NamingValidationResult> ValidateNewEnvironmentLocationAsync(string root, bool exportMode = false);

        NamingValidationResult ValidateNewEnvironmentLocation(string root, bool exportMode = false);

        NamingValidationResult ValidateNewEnvironmentNaming(string root, string name, bool exportMode = false);

        IEnvironmentInfo CreateEnvironment();
    }
}
