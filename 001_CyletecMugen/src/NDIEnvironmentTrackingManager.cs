namespace Cyletec.Mugen
{
    using Newtonsoft.Json;
    using Cyletec.DevInterface.DirScanner;
    using Cyletec.NDI.Common;
    using Cyletec.NDI.Utilities;
    using Cyletec.Zarf.v1;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Keeps per-file trackers for one environment. CreatePreInstallRecovery records signatures
    /// before a release is installed, TryUpdatePostInstallRecovery records them afterwards, and the
    /// Try*Files methods undo them on uninstall.
    /// </summary>
    public class NDIEnvironmentTrackingManager
    {
        /// <summary>The temporary signature identifier used to indicate a signature that is not yet known</summary>
        private const string TEMP_SIGNATURE = "TEMPSIGNATURE.001";

        /// <summary>
        /// Represents the rollback recover type in TryRollbackFiles
        /// </summary>
        private enum RollbackActionType
        {
            Recover,
            Delete
        }

        /// <summary>
        /// Private so that instances are only made through CreateInstance.
        /// </summary>
        private NDIEnvironmentTrackingManager()
        {
            /* Intentionally left empty */
        }

        private NDIEnvironmentTrackingManager(string fullEnvironmentName)
        {
            this.FullEnvironmentName = fullEnvironmentName;
        }

        /// <summary>
        /// Generate a NDIEnvironmentTrackingManager object
        /// </summary>
        /// <param name="fullEnvironmentName">Environment being tracked</param>
        /// <returns>A NDIEnvironmentTrackingManager</returns>
        public static NDIEnvironmentTrackingManager CreateInstance(string fullEnvironmentName)
        {
            // An empty name is accepted; only null is rejected.
            if (fullEnvironmentName == null) { throw new ArgumentNullException("fullEnvironmentName"); }

            return new NDIEnvironmentTrackingManager(fullEnvironmentName);
        }

        /// <summary>
        /// Gets the environment being tracked
        /// </summary>
        public string FullEnvironmentName { get; private set; }

        /// <summary>
        /// Deletes or rollbacks files to an uninstalled state
        /// </summary>
        /// <param name="action">Action to take on the file</param>
        /// <param name="rollback">NDI rollback entry</param>
        /// <param name="releaseUninstalled">Release uninstalled</param>
        /// <param name="deleteFileIfRollbackTrackerIsEmpty">Indicates whether to delete a tracked file, if the rollback tracker is empty</param>
        /// <param name="failedRecover">List of files failed to recover</param>
        /// <param name="token">Allow for cancellation of the rollback</param>
        /// <param name="percentageCompleted">Provider for percent completed</param>
        /// <returns>True if all files are in requested state; false otherwise</returns>
        private bool ExecuteRollbackAction(
            RollbackActionType action,
            Zarf1NdiRollback rollback,
            IRelease releaseUninstalled,
            bool deleteFileIfRollbackTrackerIsEmpty,
            out IList<string> failedRecover,
            CancellationToken token,
            InstallUtilities.PercentageReportDelegate percentageCompleted = null)
        {
            // The false value that every failure is ANDed into success.
            bool failedCode = false;

            List<string> rollbackFiles = this.GetRollbackFiles(rollback);
            List<string> rollbackUntrackedFiles = this.GetRollbackUntrackedFiles(rollback);

            failedRecover = new List<string>();

            // Return whether we were able to update all the files
            bool success = true;

            // Make sure to first rollback modified files.
            double percentage = 0;
            double incrementCompletedValue = 0;
            if (rollbackFiles.Any() || rollbackUntrackedFiles.Any())
            {
                // Each file counts as an equal share of 100. For example, 3 tracked files and 1
                // untracked file give 25 per file. When both lists are empty the increment stays
                // 0, so there is no division by zero and only the final 100 is reported.
                incrementCompletedValue = 100f / (rollbackFiles.Count + rollbackUntrackedFiles.Count);
            }

            // Tracked files (unchanged and modified) are handled before untracked ones, so any
            // restore happens before added files are removed.
            foreach (string file in rollbackFiles)
            {
                // Cancellation returns at once without logging the failures gathered so far; files
                // handled before this point stay in their new state.
                if (token.IsCancellationRequested)
                {
                    return false;
                }

                // Get full tracked file and ensure the path is correct
                string trackedFile = ReleaseFileTracking.GetTrackedFullFilePath(this.FullEnvironmentName, releaseUninstalled, file);

                // Delete mode removes the tracked file without reading or updating its tracker.
                if (action == RollbackActionType.Delete)
                {
                    if (File.Exists(trackedFile))
                    {
                        if (!Utils.SafeFileDelete(trackedFile))
                        {
                            // Add to the list of failed recovers
                            failedRecover.Add(string.Format("File: {0}  Release: {1}", trackedFile, releaseUninstalled.Name));

                            // Unable to recover file
                            success &= failedCode;
                        }
                    }
                }
                else if (action == RollbackActionType.Recover)
                {
                    // Load up the Release File Tracker
                    var tracking = ReleaseFileTracking.Load(this.FullEnvironmentName, releaseUninstalled, file, true);

                    // Attempt to restore the file
                    if (!tracking.TryRestoreFile(releaseUninstalled.Id))
                    {
                        // Add to the list of failed recovers
                        failedRecover.Add(string.Format("File: {0}  Release: {1}", trackedFile, releaseUninstalled.Name));

                        // Unable to recover the file, consider all files as failed state
                        success &= failedCode;
                    }

                    // Save the tracker so the next file tracked will have a reference to it
                    if (!Utils.TrySaveTextFile(tracking.NDITrackerFullFileName, ReleaseFileTracking.Serialize(tracking)))
                    {
                        // Add to the list of failed recovers
                        failedRecover.Add(file);

                        // Unable to save tracking file, consider all files as failed state
                        success &= failedCode;
                    }

                    // Determine if we need to delete the file if the tracking file is empty
                    if (deleteFileIfRollbackTrackerIsEmpty && tracking.IsEmpty)
                    {
                        // Restored to pre Infiniti state, delete the file so no artifacts are left in the environment
                        Utils.SafeFileDelete(trackedFile);
                    }
                }

                // Keep track of percent completion if valid
                percentage += incrementCompletedValue;
                // Adding the floating-point increments can go slightly past 100, so the total is
                // clamped before it is reported.
                if (percentage > 100)
                {
                    percentage = 100;
                }

                if (percentageCompleted != null)
                {
                    // Ceiling rounds partial progress up. For example, 33.33 is reported as 34, so
                    // the first step never shows as 0.
                    percentageCompleted((Convert.ToInt16(Math.Ceiling(percentage))));
                }

                // User notified in logging mechanism from TryRestoreFile to specify file we couldn't restore
            }

            // Only the failures from the tracked-file pass are logged here. Failures from the
            // untracked pass below are added to the same list, but they are only returned to the
            // caller and not logged.
            if (failedRecover.Any())
            {
                string failedFiles = String.Join(Environment.NewLine, failedRecover);
                FileRecoveryException inner = new FileRecoveryException(failedFiles);
                Logger.Instance.Log(inner, true);
            }

            // Rollback files not tracked, such added files
            foreach (string untrackedFile in rollbackUntrackedFiles)
            {
                if (token.IsCancellationRequested)
                {
                    return false;
                }

                // Only need to delete if there is no tracker associated with the file
                string trackerFile = ReleaseFileTracking.GetTrackerFullFilePath(this.FullEnvironmentName, releaseUninstalled, untrackedFile);
                // An untracked file that has gained a tracker since then is treated as owned by
                // some release, so it is left in place instead of being deleted.
                if (!File.Exists(trackerFile))
                {
                    string trackedFile = ReleaseFileTracking.GetTrackedFullFilePath(this.FullEnvironmentName, releaseUninstalled, untrackedFile);

                    if (File.Exists(trackedFile))
                    {
                        if (!Utils.SafeFileDelete(trackedFile))
                        {
                            // Add to the list of failed recovers
                            failedRecover.Add(string.Format("File: {0}  Release: {1}", trackedFile, releaseUninstalled.Name));

                            // Unable to recover file
                            success &= failedCode;
                        }
                    }
                }

                // Keep track of percent completion if valid
                percentage += incrementCompletedValue;
                if (percentage > 100)
                {
                    percentage = 100;
                }
                
                if (percentageCompleted != null)
                {
                    percentageCompleted((Convert.ToInt16(Math.Ceiling(percentage))));
                }
            }

            // Always ends on 100, even when there were no files or rounding stopped the count
            // short of it.
            if (percentageCompleted != null)
            {
                percentageCompleted(100);
            }

            // User notified in logging mechanism from DeleteFile to specify file we couldn't delete/restore
            return success;
        }

        /// <summary>
        /// Deletes files that have been modified
        /// </summary>
        /// <param name="rollback">NDI rollback information</param>
        /// <param name="releaseUninstalled">The release being uninstalled</param>
        /// <param name="failedRecover">List of files that failed to rollback</param>
        /// <param name="token">Allow for cancellation of the rollback</param>
        /// <param name="percentageCompleted">Provider for percent completed</param>
        /// <returns>True if all added files are deleted; false otherwise</returns>
        public bool TryDeleteFiles(
            Zarf1NdiRollback rollback,
            IRelease releaseUninstalled,
            out IList<string> failedRecover,
            CancellationToken token,
            InstallUtilities.PercentageReportDelegate percentageCompleted = null)
        {
            if (rollback == null) { throw new ArgumentNullException("rollback"); }

            return this.ExecuteRollbackAction(
                                RollbackActionType.Delete,
                                rollback,
                                releaseUninstalled,
                                false,
                                out failedRecover, 
                                token,
                                percentageCompleted);
        }

        /// <summary>
        /// Rolls back files that have been modified
        /// </summary>
        /// <param name="rollback">NDI rollback information</param>
        /// <param name="releaseUninstalled">The release being uninstalled</param>
        /// <param name="deleteFileIfRollbackTrackerIsEmpty">Indicates whether to delete a tracked file, if the rollback tracker is empty</param>
        /// <param name="failedRecover">List of files that failed to rollback</param>
        /// <param name="token">Allow for cancellation of the rollback</param>
        /// <param name="percentageCompleted">Provider for percent completed</param>
        /// <returns>True if all files are rolled back; false otherwise</returns>
        public bool TryRollbackFiles(
            Zarf1NdiRollback rollback,
            IRelease releaseUninstalled,
            bool deleteFileIfRollbackTrackerIsEmpty,
            out IList<string> failedRecover,
            CancellationToken token,
            InstallUtilities.PercentageReportDelegate percentageCompleted = null)
        {
            if (rollback == null) { throw new ArgumentNullException("rollback"); }
        
            return this.ExecuteRollbackAction(
                                RollbackActionType.Recover, 
                                rollback,
                                releaseUninstalled,
                                deleteFileIfRollbackTrackerIsEmpty, 
                                out failedRecover,
                                token,
                                percentageCompleted);
        }

        /// <summary>
        /// Creates the pre install recovery files
        /// </summary>
        public void CreatePreInstallRecovery(Zarf1NdiRollback rollback, IRelease releaseToBeInstalled)
        {
            // Throw if rollback is null.
            if (rollback == null) { throw new ArgumentNullException("rollback"); }

            List<ReleaseFileTracking> filesTracked = new List<ReleaseFileTracking>();

            // verify unmodified files
            if (rollback.SigUnchanged != null && rollback.SigUnchanged.Any())
            {
                foreach (FileInventory fi in rollback.SigUnchanged)
                {
                    if (fi != null && !String.IsNullOrWhiteSpace(fi.Filename))
                    {
                        var file = Utils.StripQuotes(CommandExpander.ExpandMugenTokensAndWindowsEnvironment(
                                                        this.FullEnvironmentName,
                                                        releaseToBeInstalled,
                                                        fi.Filename));
                        // The tracker is keyed by the unexpanded name fi.Filename, not the
                        // expanded path.
                        var tracking = ReleaseFileTracking.Load(this.FullEnvironmentName, releaseToBeInstalled, fi.Filename, createNew: true);
                                            
                        // Unchanged files are tracked with the signature already known from the
                        // rollback inventory.
                        if (!tracking.TryAddPackageTracking(TrackingType.ReleaseInstallation, releaseToBeInstalled.Id, fi.Signature))
                        {
                            // Before throwing, every tracker already handled in this call is
                            // written out again, so the trackers saved before the failure are not
                            // left half-written.
                            this.RecoverPreviousTrackerFiles(filesTracked);
                            throw new FileRecoveryException(string.Format(Localization.Localization.Installer_UnableToBackupPackageFile, releaseToBeInstalled.Name));
                        }

                        // The tracker is added before its save, so a failed save also writes out
                        // this tracker again.
                        filesTracked.Add(tracking);

                        // Only save tracking files we track on modification
                        if (!Utils.TrySaveTextFile(tracking.NDITrackerFullFileName, ReleaseFileTracking.Serialize(tracking)))
                        {
                            this.RecoverPreviousTrackerFiles(filesTracked);
                            throw new FileRecoveryException(string.Format(Localization.Localization.Installer_UnableToBackupPackageFile, releaseToBeInstalled.Name));
                        }
                    }
                }
            }

            // verify files that will be modified
            if (rollback.SigModified != null && rollback.SigModified.Any())
            {
                // Entries that are null or whitespace are skipped; unchanged files are handled
                // first, then modified ones.
                foreach (string f in rollback.SigModified)
                {
                    if (!String.IsNullOrWhiteSpace(f))
                    {
                        var file = Utils.StripQuotes(CommandExpander.ExpandMugenTokensAndWindowsEnvironment(
                                                        this.FullEnvironmentName,
                                                        releaseToBeInstalled,
                                                        f));
                        var tracking = ReleaseFileTracking.Load(this.FullEnvironmentName, releaseToBeInstalled, f, createNew: true);
                        
                        // We don't know the future signature, but will indicate to ignore the signature                    
                        if (!tracking.TryAddPackageTracking(TrackingType.ReleaseInstallation, releaseToBeInstalled.Id, TEMP_SIGNATURE))
                        {
                            this.RecoverPreviousTrackerFiles(filesTracked);
                            throw new FileRecoveryException(string.Format(Localization.Localization.Installer_UnableToBackupPackageFile, releaseToBeInstalled.Name));
                        }

                        filesTracked.Add(tracking);

                        // Only save tracking files we track on modification
                        if (!Utils.TrySaveTextFile(tracking.NDITrackerFullFileName, ReleaseFileTracking.Serialize(tracking)))
                        {
                            this.RecoverPreviousTrackerFiles(filesTracked);
                            throw new FileRecoveryException(string.Format(Localization.Localization.Installer_UnableToBackupPackageFile, releaseToBeInstalled.Name));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the post install recovery files
        /// </summary>
        public bool TryUpdatePostInstallRecovery(Zarf1NdiRollback rollback, IRelease releaseInstalled, out List<string> failedFiles)
        {
            failedFiles = new List<string>();

            // failedFiles is assigned before the null check, so the out argument is set even when
            // this throws.
            if (rollback == null) { throw new ArgumentNullException("rollback"); }

            // With nothing modified, there is nothing to update and the method returns true.
            if (rollback.SigModified != null && rollback.SigModified.Any())
            {
                ReleaseFileTracking tracking = null;

                foreach (string f in rollback.SigModified)
                {
                    // The expanded path has its quotes stripped, as in
                    // CreatePreInstallRecovery, and it is used only for the existence check and
                    // the signature.
                    var file = Utils.StripQuotes(CommandExpander.ExpandMugenTokensAndWindowsEnvironment(
                                                this.FullEnvironmentName,
                                                releaseInstalled,
                                                f));

                    // A modified file that does not exist after install cannot have its signature
                    // taken, so it is reported as failed.
                    if (File.Exists(file))
                    {
                        tracking = ReleaseFileTracking.Load(this.FullEnvironmentName, releaseInstalled, f, createNew: true);
                        FileRecord record = new FileRecord(file);
                        var signature = record.CalculatedSignature;

                        // Update signature to the actual value
                        tracking.TryUpdateBinaryEntrySignature(releaseInstalled.Id, signature);

                        // Only save tracking files we track on modification
                        if (!Utils.TrySaveTextFile(tracking.NDITrackerFullFileName, ReleaseFileTracking.Serialize(tracking)))
                        {
                            failedFiles.Add(f);
                        }
                    }
                    else
                    {
                        failedFiles.Add(f);
                    }
                }
            }

            if (failedFiles.Any())
            {
                string files = string.Join(Environment.NewLine, failedFiles);
                FileRecoveryException inner = new FileRecoveryException(files);
                Logger.Instance.Log(inner, true);
            }

            if (failedFiles.Count > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets rollback files in a list of strings format given a NDIRollback entity
        /// </summary>
        /// <param name="rollback">Rollback information</param>
        /// <returns>List of rollback names in a list string format</returns>
        private List<string> GetRollbackFiles(Zarf1NdiRollback rollback)
        {
            List<string> files = new List<string>();

            // A null rollback or null lists give an empty result instead of throwing.
            if (rollback != null)
            {
                if (rollback.SigUnchanged != null)
                {
                    foreach (FileInventory fi in rollback.SigUnchanged)
                    {
                        // Null FileInventory entries are not filtered out here, unlike in
                        // CreatePreInstallRecovery, so one would throw when its Filename is read.
                        files.Add(fi.Filename);
                    }
                }

                if (rollback.SigModified != null)
                {
                    foreach (string s in rollback.SigModified)
                    {
                        files.Add(s);
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// Gets rollback files that are not currently tracked in a list of strings format given a NDIRollback entity
        /// </summary>
        /// <param name="rollback">Rollback information</param>
        /// <returns>List of rollback names in a list string format</returns>
        private List<string> GetRollbackUntrackedFiles(Zarf1NdiRollback rollback)
        {
            var result = new List<string>();
            if ((rollback != null) && (rollback.FilesNotTracked != null))
            {
                // Copies the list, so the caller's loop does not enumerate
                // rollback.FilesNotTracked itself.
                rollback.FilesNotTracked.ForEach(f => { result.Add(f); });
            }
            return result;
        }

        /// <summary>
        /// Recovers trackers
        /// </summary>
        private void RecoverPreviousTrackerFiles(List<ReleaseFileTracking> trackers)
        {
            foreach (ReleaseFileTracking tracker in trackers)
            {
                // Save failures are ignored here; the caller throws anyway.
                Utils.TrySaveTextFile(tracker.NDITrackerFullFileName, ReleaseFileTracking.Serialize(tracker), 2);
            }
        }
    }
}
