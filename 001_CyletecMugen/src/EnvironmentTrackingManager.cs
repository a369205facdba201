/*
 * Keeps per-file tracker records so that an environment's files can be restored, deleted or
 * re-tracked as releases are installed, uninstalled or swapped. CreatePreInstallRecovery adds a
 * ReleaseInstallation entry for each file in a rollback manifest, and TryUpdatePostInstallRecovery
 * later recomputes signatures from disk for the modified files. TryRollbackFiles and
 * TryDeleteFiles both route into ExecuteRollbackAction, which walks the tracked files first and
 * then the untracked ones, with cancellation and progress reporting.
 * PrepareEnvironmentForReleaseUpdate merges the manifests of two releases, compares them with the
 * set helpers, and rewrites backup tracking to match. The only state is the path given to a
 * factory and the IsNDIComponent flag, which makes ExecuteRollbackAction and
 * PrepareEnvironmentForReleaseUpdate skip their work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Cyletec.DevInterface.DirScanner;
using Cyletec.NDI.Utilities.Extensions;
using Cyletec.Zarf.v1;

namespace Cyletec.Mugen
{
    public class EnvironmentTrackingManager : IEnvironmentTrackingManager
    {
        /// <summary>
        /// Placeholder signature that CreatePreInstallRecovery records for every SigModified file.
        /// TryUpdatePostInstallRecovery later computes a real signature from the file on disk and
        /// passes it to the tracker for the same release id.
        /// </summary>
        private const string TEMP_SIGNATURE = "TEMPSIGNATURE.001";
        /// <summary>
        /// Set once by the constructor. FullEnvironmentName and EnvironmentInfo both return it, so
        /// every tracker path and token expansion in this class is derived from this one value.
        /// </summary>
        private string _componentPath;

        /// <summary>
        /// Both constructors are private, so instances can only be created through CreateInstance
        /// or CreateInstanceForNDIComponent.
        /// </summary>
        private EnvironmentTrackingManager() { }

        private EnvironmentTrackingManager(string componentPath, bool isNDIComponent)
        {
            _componentPath = componentPath;
            IsNDIComponent = isNDIComponent;
        }

        /// <summary>
        /// Only the constructor sets this. When it is true, ExecuteRollbackAction reports success
        /// without touching disk, and PrepareEnvironmentForReleaseUpdate returns straight away.
        /// </summary>
        public bool IsNDIComponent { get; private set; }

        /// <summary>
        /// Rejects only null. An empty string passes this check, whereas the NDI factory below
        /// rejects empty paths as well.
        /// </summary>
        public static IEnvironmentTrackingManager CreateInstance(string environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            return new EnvironmentTrackingManager(environment, false);
        }

        /// <summary>
        /// Rejects both null and empty, and marks the instance as an NDI component so that rollback
        /// and update preparation become no-ops.
        /// </summary>
        public static IEnvironmentTrackingManager CreateInstanceForNDIComponent(string componentPath)
        {
            if (String.IsNullOrEmpty(componentPath))
            {
                throw new ArgumentNullException("componentPath");
            }
            return new EnvironmentTrackingManager(componentPath, true);
        }

        /// <summary>
        /// Returns the same value as EnvironmentInfo. The code uses this property when building
        /// tracked file paths and when expanding tokens.
        /// </summary>
        public string FullEnvironmentName
        {
            get
            {
                return _componentPath;
            }
        }

        /// <summary>
        /// The code uses this property when loading or probing tracker records. It returns the same
        /// path as FullEnvironmentName.
        /// </summary>
        public string EnvironmentInfo
        {
            get
            {
                return _componentPath;
            }
        }

        /// <summary>
        /// Selects the per-file branch inside ExecuteRollbackAction: Recover restores the file from
        /// its tracker, and Delete removes the tracked file.
        /// </summary>
        private enum RollbackActionType
        {
            Recover,
            Delete
        }

        /// <summary>
        /// Flattens the rollback into one list, SigUnchanged filenames first and then SigModified
        /// names. A null rollback or a null list contributes nothing. A name that appears in both
        /// lists is returned twice, so it is processed twice.
        /// </summary>
        private List<string> GetRollbackFiles(Zarf1NdiRollback rollback)
        {
            var result = new List<string>();
            if (rollback != null)
            {
                if (rollback.SigUnchanged != null)
                {
                    foreach (var sigUnch in rollback.SigUnchanged)
                    {
                        result.Add(sigUnch.Filename);
                    }
                }
                if (rollback.SigModified != null)
                {
                    foreach (var sigMod in rollback.SigModified)
                    {
                        result.Add(sigMod);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Copies FilesNotTracked into a new list so the caller can enumerate it freely. A null
        /// rollback or a null list gives an empty result.
        /// </summary>
        private List<string> GetRollbackUntrackedFiles(Zarf1NdiRollback rollback)
        {
            var result = new List<string>();
            if (rollback != null && rollback.FilesNotTracked != null)
            {
                rollback.FilesNotTracked.ForEach(f => {
                    result.Add(f);
                });
            }
            return result;
        }

        /// <summary>
        /// Makes two passes: first the tracked files (SigUnchanged plus SigModified) with the
        /// chosen action, then FilesNotTracked to drop tracking that no longer has a reason to
        /// exist. Returns false if any file failed or cancellation was seen. failedRecover is
        /// assigned first, so it is non-null on every return path.
        /// </summary>
        private bool ExecuteRollbackAction(
            RollbackActionType action,
            Zarf1NdiRollback rollback,
            IRelease releaseUninstalled,
            bool deleteFileIfRollbackTrackerIsEmpty,
            out IList<string> failedRecover,
            CancellationToken token,
            bool ignoreErrors = false,
            InstallUtilities.PercentageReportDelegate percentageCompleted = null)
        {
            failedRecover = new List<string>();
            // NDI components return success with an empty failure list and send no progress
            // reports at all.
            if (IsNDIComponent)
            {
                return true;
            }

            var rollbackFiles = GetRollbackFiles(rollback);
            var filesNotTracked = GetRollbackUntrackedFiles(rollback);

            var filesRecovered = true;

            // used for the progress indicator
            var percentage = 0.0;
            var increment = 0.0;
            // Every item from both passes shares the 0–100 scale. For example, 3 tracked files
            // plus 1 untracked file give 100/4 = 25 per item, so the reports are 25, 50, 75 and
            // 100. With no files, increment stays 0 and only the final 100 is reported.
            if (rollbackFiles.Any() || filesNotTracked.Any())
            {
                increment = 100f / (rollbackFiles.Count + filesNotTracked.Count);
            }

            foreach (var filename in rollbackFiles)
            {
                // Cancellation returns false immediately. Files handled so far stay handled,
                // failures collected so far are not logged, and the final 100% report is skipped.
                if (token.IsCancellationRequested)
                {
                    return false;
                }

                // Resolves where this manifest entry lives on disk for the given release, from the
                // environment path and the entry's name.
                var trackedFullFilePath = ReleaseFileTracking.GetTrackedFullFilePath(FullEnvironmentName, releaseUninstalled, filename);

                switch(action)
                {
                    case RollbackActionType.Delete:
                        // A file that is already missing is not a failure. Only an existing file
                        // that SafeFileDelete cannot remove is recorded, and that makes the method
                        // return false.
                        if (File.Exists(trackedFullFilePath) && !Utils.SafeFileDelete(trackedFullFilePath))
                        {
                            failedRecover.Add(String.Format("File: {0}  Release: {1}", trackedFullFilePath, releaseUninstalled.Name));
                            filesRecovered = false;
                        }
                        break;
                    case RollbackActionType.Recover:
                        // Loads the tracker record for this file under the uninstalled release.
                        var trackerFile = ReleaseFileTracking.Load(EnvironmentInfo, releaseUninstalled, filename);
                        // An empty tracker with the flag set means there is nothing to restore, so
                        // the live file is deleted. The delete result is ignored here, so a failed
                        // delete is not counted.
                        if (trackerFile.IsEmpty && deleteFileIfRollbackTrackerIsEmpty)
                        {
                            Utils.SafeFileDelete(trackedFullFilePath);
                        }
                        else
                        {
                            // Both calls run before the check, so the tracker is saved even when
                            // the restore fails. Either failure records the file and makes the
                            // overall result false.
                            var restored = trackerFile.TryRestoreFile(releaseUninstalled.Id);
                            var saved = trackerFile.Save();
                            if (!restored || !saved)
                            {
                                failedRecover.Add(String.Format("File: {0}  Release: {1}", trackedFullFilePath, releaseUninstalled.Name));
                                filesRecovered = false;
                            }
                            else
                            {
                                var ndiTrackerFullPath = trackerFile.NDITrackerFullPath;
                                // After a successful restore, a tracker that is now empty (with
                                // the flag set) has both its tracker file and the file at
                                // EnvironmentFileFullPath deleted. Neither delete result is
                                // checked.
                                if (deleteFileIfRollbackTrackerIsEmpty && trackerFile.IsEmpty)
                                {
                                    var originalFullFilePath = trackerFile.EnvironmentFileFullPath;
                                    Utils.SafeFileDelete(ndiTrackerFullPath);
                                    Utils.SafeFileDelete(originalFullFilePath);
                                }
                                // This can run in addition to the empty-tracker branch above. It
                                // covers the case where the single remaining entry is user-content
                                // tracking.
                                if (trackerFile.Count == 1 && trackerFile.HasUserContentTracking)
                                {
                                    // remove the tracking file, as there's no other tracking in it
                                    Utils.SafeFileDelete(ndiTrackerFullPath);
                                }
                            }
                        }
                        break;
                }
                // The clamp keeps accumulated floating-point error from pushing the value above
                // 100 before it is rounded up.
                percentage += increment;
                if (percentage > 100)
                {
                    percentage = 100;
                }
                if (percentageCompleted != null)
                {
                    // The value is rounded up, so a partial step such as 33.3 is reported as 34
                    // rather than 33.
                    percentageCompleted(Convert.ToInt16(Math.Ceiling(percentage)));
                }
            }
            // Logs only the failures gathered in the tracked-file pass, joined one per line.
            // ignoreErrors suppresses this log entry but does not change the return value.
            if (failedRecover.Any() && !ignoreErrors)
            {
                var ex = new FileRecoveryException(string.Join(Environment.NewLine, failedRecover));
                Logger.Instance.Log(ex, true);
            }

            // For backup only. Remove files that have no further reason to be tracked.
            // This would happen with releases that work on the same file paths, but with different release-only content.

            foreach (var modifiedFilename in filesNotTracked)
            {
                // Same cancellation behaviour as in the first pass: return false at once, with no
                // final progress report.
                if (token.IsCancellationRequested)
                {
                    return false;
                }

                // Whether a tracker record exists decides the branch. With no record, the file is
                // simply removed. With a record, the tracker is checked for any remaining reason
                // to keep the file.
                var tracked = ReleaseFileTracking.TrackerExists(EnvironmentInfo, releaseUninstalled, modifiedFilename);
                var trackedFullFilePath = ReleaseFileTracking.GetTrackedFullFilePath(FullEnvironmentName, releaseUninstalled, modifiedFilename);
                // With no tracker, an existing file is deleted. Only a failed delete of an
                // existing file is recorded as a failure.
                if (!tracked)
                {
                    if (File.Exists(trackedFullFilePath) && !Utils.SafeFileDelete(trackedFullFilePath))
                    {
                        failedRecover.Add(String.Format("File: {0}  Release: {1}", trackedFullFilePath, releaseUninstalled.Name));
                        filesRecovered = false;
                    }
                }
                else
                {
                    var trackerFile = ReleaseFileTracking.Load(EnvironmentInfo, releaseUninstalled, modifiedFilename);
                    // A tracker with neither release-installation nor backup entries is cleared.
                    // Then both the tracker file and the environment file are deleted, and neither
                    // delete result is checked.
                    if (!trackerFile.HasReleaseInstallationTracking && !trackerFile.HasBackupTracking)
                    {
                        trackerFile.TryRemoveAllTrackingEntries();
                        var ndiTrackerFullPath = trackerFile.NDITrackerFullPath;
                        var environmentFileFullPath = trackerFile.EnvironmentFileFullPath;
                        Utils.SafeFileDelete(ndiTrackerFullPath);
                        // delete the backup file after removing backup tracking
                        Utils.SafeFileDelete(environmentFileFullPath);
                    }
                }

                // Progress advances once per untracked entry, whichever branch ran.
                percentage += increment;
                if (percentage > 100)
                {
                    percentage = 100;
                }
                if (percentageCompleted != null)
                {
                    percentageCompleted(Convert.ToInt16(Math.Ceiling(percentage)));
                }
            }
            // Reached only when neither loop was cancelled, so callers always see 100 at the end
            // of a completed run, even when there were no files.
            if (percentageCompleted != null)
            {
                percentageCompleted(100);
            }
            // True only if no delete, restore or save failed in either pass.
            return filesRecovered;
        }

        /// <summary>
        /// Deletes the release's tracked files instead of restoring them. false is passed for
        /// deleteFileIfRollbackTrackerIsEmpty because the Delete branch never reads it.
        /// releaseUninstalled is not null-checked here, and it is used for paths and failure text.
        /// </summary>
        public bool TryDeleteFiles(
            Zarf1NdiRollback rollback,
            IRelease releaseUninstalled,
            out IList<string> failedRecover,
            CancellationToken token,
            bool ignoreErrors = false,
            InstallUtilities.PercentageReportDelegate percentageCompleted = null)
        {
            if (rollback == null)
            {
                throw new ArgumentNullException("rollback");
            }
            return ExecuteRollbackAction(RollbackActionType.Delete, rollback, releaseUninstalled, false, out failedRecover, token, ignoreErrors, percentageCompleted);
        }

        /// <summary>
        /// Restores the release's tracked files from their trackers. A null rollback throws before
        /// any file is touched. When deleteFileIfRollbackTrackerIsEmpty is set, files whose tracker
        /// has nothing left are deleted.
        /// </summary>
        public bool TryRollbackFiles(
            Zarf1NdiRollback rollback,
            IRelease releaseUninstalled,
            bool deleteFileIfRollbackTrackerIsEmpty,
            out IList<string> failedRecover,
            CancellationToken token,
            bool ignoreErrors = false,
            InstallUtilities.PercentageReportDelegate percentageCompleted = null)
        {
            if (rollback == null)
            {
                throw new ArgumentNullException("rollback");
            }
            return ExecuteRollbackAction(RollbackActionType.Recover, rollback, releaseUninstalled, deleteFileIfRollbackTrackerIsEmpty, out failedRecover, token, ignoreErrors, percentageCompleted);
        }

        /// <summary>
        /// Returns true as soon as any install command in any zarf has the Java handler with the
        /// specifier exactly "mergeCopy". The string comparison is case-sensitive. An empty list
        /// returns false.
        /// </summary>
        private bool IsReleasePatch(IList<Zarf> zarfs, IRelease release)
        {
            if (zarfs.Any())
            {
                foreach (var zarf in zarfs)
                {
                    foreach (var cmd in zarf.NdiInstructionsJson.Install.CommandList)
                    {
                        if (cmd.Handler == Command.HandlerKind.Java)
                        {
                            if (cmd.CmdSpecifier.Equals("mergeCopy"))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adjusts tracker records before one release replaces another. The action decides which
        /// release is "previous" and which is "new", and which zarfs supply the new manifest. Both
        /// manifests are then merged and compared, stale tracking is updated or removed, and backup
        /// tracking is either restored (for a downgrade) or removed (for an upgrade) on the added
        /// files.
        /// </summary>
        public void PrepareEnvironmentForReleaseUpdate(
            IList<Zarf> releaseToBeInstalledZarfs,
            IRelease releaseToBeInstalled,
            IRelease previousReleaseInstalled)
        {
            // Missing releases, an empty zarf list, or an NDI component mean there is nothing to
            // compare, so the method returns without changes.
            if (releaseToBeInstalled == null || previousReleaseInstalled == null || releaseToBeInstalledZarfs == null || !releaseToBeInstalledZarfs.Any() || IsNDIComponent)
            {
                return;
            }
            IRelease prevRelease = null;
            IRelease newRelease = null;
            IList<Zarf> prevInstalledZarfs = null;

            var isDowngrade = false;
            // Downgrade and plain Install actions leave tracking untouched.
            if (releaseToBeInstalled.Action == InstallerAction.Downgrade || releaseToBeInstalled.Action == InstallerAction.Install)
            {
                return;
            }
            else if (releaseToBeInstalled.Action == InstallerAction.Rollback || releaseToBeInstalled.Action == InstallerAction.RollForward)
            {
                // For Rollback and RollForward, the release being installed is the new side, and
                // its own zarfs supply the new manifest.
                newRelease = releaseToBeInstalled;
                prevRelease = previousReleaseInstalled;
                prevInstalledZarfs = releaseToBeInstalledZarfs;
            }
            else if (releaseToBeInstalled.Action == InstallerAction.Uninstall || releaseToBeInstalled.Action == InstallerAction.Revert)
            {
                if (previousReleaseInstalled == null)
                {
                    return;
                }

                // For Uninstall and Revert, the roles swap: the release being removed becomes
                // prevRelease, and the new manifest comes from the stored app-data copy of the
                // release that remains.
                isDowngrade = true;
                newRelease = previousReleaseInstalled;
                prevRelease = releaseToBeInstalled;
                prevInstalledZarfs = MugenZarfV1Installer.LoadAppDataZarfDeployLogicCopy(newRelease);
            }
            else
            {
                return;
            }

            // Comparing a release with itself would produce no differences, so nothing is done.
            if (prevRelease.Id == newRelease.Id)
            {
                return;
            }

            // Releases whose zarfs contain a mergeCopy command skip the tracking adjustment
            // entirely.
            if (IsReleasePatch(prevInstalledZarfs, newRelease))
            {
                return;
            }

            // isRollbackSafe is true only when the previous release's merged manifest has no
            // untracked files. It widens GetFilesDeleted and changes how updateRevertTracking
            // treats the trackers it loads.
            var prevRollback = GetCombinedRollbackFromInstalledRelease(prevRelease);
            var isRollbackSafe = !prevRollback.FilesNotTracked.Any();
            // Despite the variable name, this merges the zarfs chosen above. Those are the new
            // release's zarfs for Rollback and RollForward, and the remaining release's stored
            // zarfs for Uninstall and Revert.
            var newRollback = GetCombineRollbackFromZarfs(prevInstalledZarfs);
            var isDowngradeSafe = !newRollback.FilesNotTracked.Any();

            // Leftovers are entries of the previous manifest (untracked, modified or unchanged)
            // that appear in no list of the new manifest, including its deleted list. For example,
            // prev SigModified {a.cfg, b.cfg} and new SigModified {b.cfg} give a leftover of
            // {a.cfg}.
            var leftovers = GetLeftOvers(prevRollback, newRollback);

            // Additions are entries of the new manifest missing from the previous manifest's
            // untracked, modified and unchanged lists. The previous manifest's deleted list is
            // ignored here. For example, new SigModified {b.cfg, c.cfg} against prev {a.cfg,
            // b.cfg} gives {c.cfg}.
            var newSigModUnch = GetAdditions(prevRollback, newRollback);
            var filesDeleted = new List<string>();
            var filesTrackedPrevDeletedRemoved = new List<string>();

            // during upgrade remove files in the current rollback that no longer exist in the new version...
            if (!isDowngrade)
            {
                // On an upgrade, this collects the new manifest's deleted files that the previous
                // manifest tracked as modified or unchanged, or as untracked when isRollbackSafe
                // is true.
                filesDeleted = GetFilesDeleted(prevRollback, newRollback, isRollbackSafe);
            }
            else
            {
                // during rollback remove files in the new rollback that no longer exist in the current version...
                filesTrackedPrevDeletedRemoved = GetFilesDeleted(newRollback, prevRollback, isDowngradeSafe);
            }

            // Rewrites the tracker for one file under pRelease. If the file or its tracker is
            // missing, both are deleted. When isSafe is false and pRelease was the last installer,
            // pRelease's entry is dropped and the file removed. Otherwise, if nRelease's family
            // references the last installer, the current signature is recorded as backup (and as
            // user content if the file changed). A MugenException is swallowed, so the calling
            // loop carries on with the next file.
            Action<IRelease, IRelease, string, bool, bool> updateRevertTracking = (pRelease, nRelease, filename, isSafe, deleteFromDisk) =>
            {
                try
                {
                    var trackedFullFilePath = ReleaseFileTracking.GetTrackedFullFilePath(EnvironmentInfo, pRelease, filename);
                    var trackerFilePath = ReleaseFileTracking.GetTrackerFullFilePath(EnvironmentInfo, pRelease, filename);
                    var onDiskTrackerFile = File.Exists(trackerFilePath);
                    // Without both the tracked file and its tracker file there is nothing to
                    // re-track, so whichever of the two exists is deleted.
                    if (!File.Exists(trackedFullFilePath) || !onDiskTrackerFile)
                    {
                        Utils.SafeFileDelete(trackerFilePath);
                        Utils.SafeFileDelete(trackedFullFilePath);
                        return;
                    }

                    var tracker = ReleaseFileTracking.Load(EnvironmentInfo, pRelease, filename);
                    if (tracker == null)
                    {
                        Utils.SafeFileDelete(trackedFullFilePath);
                        return;
                    }

                    // don't remove any packages in forward motion type installs
                    if (!isSafe && (tracker.ReleaseInstallationSequence != null && tracker.ReleaseInstallationSequence.Any()))
                    {
                        // The comparison uses only the last entry in the installation sequence. A
                        // file that a later release installed again keeps its tracking.
                        if (tracker.ReleaseInstallationSequence.LastOrDefault().Equals(pRelease.Id))
                        {
                            tracker.TryRemoveFile(pRelease.Id);
                            Utils.SafeFileDelete(trackedFullFilePath);
                            tracker.Save();
                            return;
                        }
                    }

                    // The file is re-tracked only when the release that last installed it belongs
                    // to nRelease's family. Otherwise the tracker is left exactly as loaded.
                    if (!nRelease.Family.ReleaseRefs.Any(g => g.Equals(tracker.ReleaseInstallationSequence.LastOrDefault())))
                    {
                        return;
                    }

                    string sig = null;
                    // A file changed since its last installation first gets a UserContent entry,
                    // so the edit is kept as well as the backup entry added next.
                    if (tracker.IsFileModifiedSinceLastInstallation)
                    {
                        sig = new FileRecord(trackedFullFilePath).CalculatedSignature;
                        tracker.TryAddPackageTracking(TrackingType.UserContent, nRelease.Id, sig);
                    }
                    sig = new FileRecord(trackedFullFilePath).CalculatedSignature;
                    tracker.TryAddPackageTracking(TrackingType.Backup, nRelease.Id, sig);
                    tracker.Save();
                    // The signature has already been saved into the tracker, so deleting the live
                    // file here leaves a record of what it contained.
                    if (deleteFromDisk)
                    {
                        Utils.SafeFileDelete(trackedFullFilePath);
                    }
                }
                catch (MugenException)
                {
                }
            };

            // For a file whose tracker exists under pRelease, restores the file from pRelease's
            // entry and saves the tracker. Files without a tracker are skipped silently.
            Action<IRelease, IRelease, string> restoreBackupTracking = (pRelease, nRelease, filename) =>
            {
                if (ReleaseFileTracking.TrackerExists(EnvironmentInfo, pRelease, filename))
                {
                    var tracker = ReleaseFileTracking.Load(EnvironmentInfo, pRelease, filename);
                    tracker.TryRestoreFile(pRelease.Id);
                    tracker.Save();
                }
            };

            // For a file whose tracker exists under pRelease, drops only pRelease's Backup entry
            // and saves. Other tracking types stay in place.
            Action<IRelease, IRelease, string> removeBackupTracking = (pRelease, nRelease, filename) =>
            {
                if (ReleaseFileTracking.TrackerExists(EnvironmentInfo, pRelease, filename))
                {
                    var tracker = ReleaseFileTracking.Load(EnvironmentInfo, pRelease, filename);
                    tracker.TryRemoveTracking(pRelease.Id, TrackingType.Backup);
                    tracker.Save();
                }
            };
            // remove stale backup tracking
            foreach (var fdelete in leftovers.FilesDeleted)
            {
                // This loop and the leftover loops below pass true, so after re-tracking, the
                // leftover file is also removed from disk.
                updateRevertTracking(prevRelease, newRelease, fdelete, isRollbackSafe, true);
            }
            // remove stale file tracking
            foreach (var fnottracked in leftovers.FilesNotTracked)
            {
                updateRevertTracking(prevRelease, newRelease, fnottracked, isRollbackSafe, true);
            }
            // for files that have been deleted during subsequent Launchpad Releases, we need to delete their tracking/ files ...
            foreach (var toBeDeletedFile in newSigModUnch.FilesDeleted)
            {
                // These two loops pass false: tracking is rewritten, but the file itself stays on
                // disk.
                updateRevertTracking(prevRelease, newRelease, toBeDeletedFile, isRollbackSafe, false);
            }
            // for files that have been removed/deleted during subsequent Launchpad Releases, but not by rollbacks,
            // we need to delete their tracking/ files
            foreach (var deletedFile in filesDeleted)
            {
                updateRevertTracking(prevRelease, newRelease, deletedFile, isRollbackSafe, false);
            }

            // handle the stateful installation case
            foreach (var deletedFile in leftovers.SigModified)
            {
                updateRevertTracking(prevRelease, newRelease, deletedFile, isRollbackSafe, true);
            }
            // for the files that no longer exist on disk (deleted)
            foreach (var deletedFile in leftovers.SigUnchanged)
            {
                updateRevertTracking(prevRelease, newRelease, deletedFile.Filename, isRollbackSafe, true);
            }

            // used for when there is a rollback
            if (isDowngrade)
            {
                // For a downgrade, files that the remaining release deleted but the removed
                // release tracked have their backup tracking restored, and so do the added files.
                foreach (var restoreFile in filesTrackedPrevDeletedRemoved)
                {
                    restoreBackupTracking(prevRelease, newRelease, restoreFile);
                }

                foreach (var modFile in newSigModUnch.SigModified)
                {
                    restoreBackupTracking(prevRelease, newRelease, modFile);
                }

                foreach (var unchFile in newSigModUnch.SigUnchanged)
                {
                    restoreBackupTracking(prevRelease, newRelease, unchFile.Filename);
                }
            }
            else
            {
                // For an upgrade, the added files lose the Backup entry recorded under the
                // previous release.
                foreach (var modFile in newSigModUnch.SigModified)
                {
                    removeBackupTracking(prevRelease, newRelease, modFile);
                }

                foreach (var unchFile in newSigModUnch.SigUnchanged)
                {
                    removeBackupTracking(prevRelease, newRelease, unchFile.Filename);
                }
            }
        }

        /// <summary>
        /// Returns the entries of toCompare.FilesDeleted that baseline lists as SigModified or
        /// SigUnchanged, or as FilesNotTracked when isRollbackSafe is true. Matching ignores case,
        /// so deleted {x.dll} against unchanged {X.DLL} yields {x.dll}. The callers pass merged
        /// rollbacks, whose four sets are never null, so no null checks are made here.
        /// </summary>
        private List<string> GetFilesDeleted(Zarf1NdiRollback baseline, Zarf1NdiRollback toCompare, bool isRollbackSafe)
        {
            var intersection = new List<string>();
            foreach (var entry in toCompare.FilesDeleted)
            {
                if ((isRollbackSafe &&
                    baseline.FilesNotTracked.Any(f => f.Equals(entry, StringComparison.InvariantCultureIgnoreCase))) ||
                    (baseline.SigModified.Any(f => f.Equals(entry, StringComparison.InvariantCultureIgnoreCase)) ||
                    baseline.SigUnchanged.Any(f => f.Filename.Equals(entry, StringComparison.InvariantCultureIgnoreCase))))
                {
                    intersection.Add(entry);
                }
            }

            foreach (var entry in baseline.SigModified)
            {
                if (isRollbackSafe)
                {
                    IsFileInAnyRollbackList(entry, toCompare, false);
                }
            }

            foreach (var entry in baseline.SigUnchanged)
            {
                if (isRollbackSafe)
                {
                    IsFileInAnyRollbackList(entry.Filename, toCompare, false);
                }
            }

            return intersection;
        }

        /// <summary>
        /// Per-list set difference: entries of each baseline list with no case-insensitive match in
        /// the same list of toCompare. A null toCompare list keeps the whole baseline list, and a
        /// null baseline list leaves an empty set. Unlike CompareLists, it also covers
        /// FilesDeleted.
        /// </summary>
        private Zarf1NdiRollback GetDifferenceFromBaseline(Zarf1NdiRollback baseline, Zarf1NdiRollback toCompare)
        {
            var result = GetEmptyRollback();

            if (baseline.FilesDeleted != null)
            {
                var tempFilesDeleted =
                    baseline.FilesDeleted.Where(
                        f =>
                            toCompare.FilesDeleted == null ||
                            !toCompare.FilesDeleted.Any(
                                f2 => f2.Equals(f, StringComparison.InvariantCultureIgnoreCase))).ToList();
                result.FilesDeleted = new SortedSet<string>(tempFilesDeleted);
            }
            if (baseline.FilesNotTracked != null)
            {
                var tempFilesNotTracked =
                    baseline.FilesNotTracked.Where(
                        f =>
                            toCompare.FilesNotTracked == null ||
                            !toCompare.FilesNotTracked.Any(
                                f2 => f2.Equals(f, StringComparison.InvariantCultureIgnoreCase))).ToList();
                result.FilesNotTracked = new SortedSet<string>(tempFilesNotTracked);
            }
            if (baseline.SigModified != null)
            {
                var tempSigModified =
                    baseline.SigModified.Where(
                        f =>
                            toCompare.SigModified == null ||
                            !toCompare.SigModified.Any(
                                f2 => f2.Equals(f, StringComparison.InvariantCultureIgnoreCase))).ToList();
                result.SigModified = new SortedSet<string>(tempSigModified);
            }
            if (baseline.SigUnchanged != null)
            {
                var tempSigUnchanged =
                    baseline.SigUnchanged.Where(f =>
                        toCompare.SigUnchanged == null ||
                        !toCompare.SigUnchanged.Any(
                            f2 => f2.Filename.Equals(f.Filename, StringComparison.InvariantCultureIgnoreCase)))
                        .ToList();
                result.SigUnchanged = new SortedSet<FileInventory>(tempSigUnchanged);
            }
            return result;
        }

        /// <summary>
        /// Method to look in all the rollback lists except for the file deleted list.
        /// Used for leftovers to see if the file's been flagged as deleted in any file type list... taking precedence over the file deleted list
        /// </summary>
        /// <param name="file"></param>
        /// <param name="rollback"></param>
        /// <param name="ignoreFilesDeletedList"></param>
        /// <returns>true if the file resides in a list other than the file deleted list</returns>
        private bool IsFileInAnyRollbackList(string file, Zarf1NdiRollback rollback, bool ignoreFilesDeletedList = false)
        {
            // With the default false, a match in FilesDeleted also returns true. So a file that
            // the other manifest only deletes still counts as present. Null lists are skipped, and
            // every comparison ignores case.
            if (!ignoreFilesDeletedList &&
                rollback.FilesDeleted != null &&
                rollback.FilesDeleted.Any(f => f.Equals(file, StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }
            if (rollback.FilesNotTracked != null &&
                rollback.FilesNotTracked.Any(f => f.Equals(file, StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }
            if (rollback.SigModified != null &&
                rollback.SigModified.Any(f => f.Equals(file, StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }
            if (rollback.SigUnchanged != null &&
                rollback.SigUnchanged.Any(e => e.Filename.Equals(file, StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the left overs of the previously installed release when we upgraded to the current Launchpad/Release
        /// </summary>
        /// <param name="installedVersion"></param>
        /// <param name="newVersion"></param>
        /// <returns></returns>
        private Zarf1NdiRollback GetLeftOvers(Zarf1NdiRollback installedVersion, Zarf1NdiRollback newVersion)
        {
            // Because the new manifest's deleted list counts as a match, a file that the new
            // version deletes is not reported as a leftover.
            return CompareLists(installedVersion, newVersion, false);
        }

        /// <summary>
        /// Keeps the baseline's untracked, modified and unchanged entries that
        /// IsFileInAnyRollbackList cannot find in toCompare. FilesDeleted of the result is always
        /// left empty.
        /// </summary>
        private Zarf1NdiRollback CompareLists(Zarf1NdiRollback baseline, Zarf1NdiRollback toCompare, bool ignoreFilesDeletedList)
        {
            var result = GetEmptyRollback();

            if (baseline.FilesNotTracked != null)
            {
                var tempFilesNotTracked = baseline.FilesNotTracked.Where(f => !IsFileInAnyRollbackList(f, toCompare, ignoreFilesDeletedList)).ToList();
                result.FilesNotTracked = new SortedSet<string>(tempFilesNotTracked);
            }
            if (baseline.SigModified != null)
            {
                var tempSigModified = baseline.SigModified.Where(f => !IsFileInAnyRollbackList(f, toCompare, ignoreFilesDeletedList)).ToList();
                result.SigModified = new SortedSet<string>(tempSigModified);
            }
            if (baseline.SigUnchanged != null)
            {
                var tempSigUnchanged =
                    baseline.SigUnchanged.Where(e => !IsFileInAnyRollbackList(e.Filename, toCompare, ignoreFilesDeletedList)).ToList();
                result.SigUnchanged = new SortedSet<FileInventory>(tempSigUnchanged);
            }
            return result;
        }

        private Zarf1NdiRollback GetAdditions(Zarf1NdiRollback installedVersion, Zarf1NdiRollback newVersion)
        {
            // The arguments are swapped and the installed version's deleted list is ignored. So a
            // file that the installed version only deleted, and the new version modifies, still
            // counts as an addition.
            return CompareLists(newVersion, installedVersion, true);
        }

        private Zarf1NdiRollback GetCombinedRollbackFromInstalledRelease(IRelease release)
        {
            // Works from the stored app-data copy of the release's zarfs, not from the live
            // environment.
            var zarfs = MugenZarfV1Installer.LoadAppDataZarfDeployLogicCopy(release);
            return GetCombineRollbackFromZarfs(zarfs);
        }

        private Zarf1NdiRollback GetEmptyRollback()
        {
            // All four sets are created non-null, so callers can enumerate or add to any list
            // without null checks.
            return new Zarf1NdiRollback
            {
                FilesDeleted = new SortedSet<string>(),
                FilesNotTracked = new SortedSet<string>(),
                SigModified = new SortedSet<string>(),
                SigUnchanged = new SortedSet<FileInventory>()
            };
        }

        /// <summary>
        /// Unions the rollback lists of all zarfs into one manifest. Zarfs without rollback data
        /// are skipped, and a null or empty list returns the empty manifest. SortedSet already
        /// ignores duplicates. Its default comparers are case-sensitive for strings and use
        /// FileInventory's own ordering, so names differing only in case are both kept.
        /// </summary>
        private Zarf1NdiRollback GetCombineRollbackFromZarfs(IList<Zarf> zarfs)
        {
            var result = GetEmptyRollback();
            if (zarfs == null || !zarfs.Any())
            {
                return result;
            }
            foreach (var zarf in zarfs)
            {
                if (zarf.NdiRollbackJson != null)
                {
                    if (zarf.NdiRollbackJson.FilesDeleted != null && zarf.NdiRollbackJson.FilesDeleted.Any())
                    {
                        zarf.NdiRollbackJson.FilesDeleted.ForEach(f =>
                        {
                            if (!result.FilesDeleted.Contains(f))
                            {
                                result.FilesDeleted.Add(f);
                            }
                        });
                    }

                    if (zarf.NdiRollbackJson.FilesNotTracked != null && zarf.NdiRollbackJson.FilesNotTracked.Any())
                    {
                        zarf.NdiRollbackJson.FilesNotTracked.ForEach(f =>
                        {
                            if (!result.FilesNotTracked.Contains(f))
                            {
                                result.FilesNotTracked.Add(f);
                            }
                        });
                    }

                    if (zarf.NdiRollbackJson.SigModified != null && zarf.NdiRollbackJson.SigModified.Any())
                    {
                        zarf.NdiRollbackJson.SigModified.ForEach(f =>
                        {
                            if (!result.SigModified.Contains(f))
                            {
                                result.SigModified.Add(f);
                            }
                        });
                    }

                    if (zarf.NdiRollbackJson.SigUnchanged != null && zarf.NdiRollbackJson.SigUnchanged.Any())
                    {
                        zarf.NdiRollbackJson.SigUnchanged.ForEach(e =>
                        {
                            if (!result.SigUnchanged.Contains(e))
                            {
                                result.SigUnchanged.Add(e);
                            }
                        });
                    }
                }
            }
            return result;
        }

        public void CreatePreInstallRecovery(Zarf1NdiRollback rollback, IRelease releaseToBeInstalled)
        {
            if (rollback == null)
            {
                throw new ArgumentNullException("rollback");
            }

            // Trackers are collected as they succeed, so a later failure can re-save each one
            // before the exception is thrown.
            var trackers = new List<ReleaseFileTracking>();
            if (rollback.SigUnchanged != null && rollback.SigUnchanged.Any())
            {
                // Null entries and entries with a blank filename are skipped. Each remaining file
                // gets a ReleaseInstallation entry carrying the signature from the manifest.
                foreach (var fileInv in rollback.SigUnchanged)
                {
                    if (fileInv != null && !String.IsNullOrWhiteSpace(fileInv.Filename))
                    {
                        var expandedFile = CommandExpander.ExpandMugenTokensAndWindowsEnvironment(FullEnvironmentName, releaseToBeInstalled, fileInv.Filename);
                        expandedFile = Utils.StripQuotes(expandedFile);
                        var tracker = ReleaseFileTracking.Load(EnvironmentInfo, releaseToBeInstalled, fileInv.Filename);
                        var success = tracker.TryAddPackageTracking(TrackingType.ReleaseInstallation, releaseToBeInstalled.Id, fileInv.Signature);
                        if (!success)
                        {
                            RecoverPreviousTrackerFiles(trackers);
                            throw new FileRecoveryException(String.Format(Localization.Installer_UnableToBackupPackageFile, releaseToBeInstalled.Name));
                        }
                        trackers.Add(tracker);
                        // The tracker is already in the list when its save fails, so it is
                        // included in the re-save pass.
                        if (!Utils.TrySaveTextFile(tracker.NDITrackerFullPath, ReleaseFileTracking.Serialize(tracker, Formatting.Indented)))
                        {
                            RecoverPreviousTrackerFiles(trackers);
                            throw new FileRecoveryException(String.Format(Localization.Installer_UnableToBackupPackageFile, releaseToBeInstalled.Name));
                        }
                    }
                }
            }
            if (rollback.SigModified != null && rollback.SigModified.Any())
            {
                foreach (var filename in rollback.SigModified)
                {
                    if (!String.IsNullOrWhiteSpace(filename))
                    {
                        var expandedFile = CommandExpander.ExpandMugenTokensAndWindowsEnvironment(FullEnvironmentName, releaseToBeInstalled, filename);
                        expandedFile = Utils.StripQuotes(expandedFile);
                        var tracker = ReleaseFileTracking.Load(EnvironmentInfo, releaseToBeInstalled, filename);
                        // The real content of a modified file is not recorded here. The
                        // placeholder signature stands in until TryUpdatePostInstallRecovery
                        // computes one from disk.
                        var success = tracker.TryAddPackageTracking(TrackingType.ReleaseInstallation, releaseToBeInstalled.Id, TEMP_SIGNATURE);
                        if (!success)
                        {
                            // restore the previous state of the trackers
                            RecoverPreviousTrackerFiles(trackers);
                            throw new FileRecoveryException(String.Format(Localization.Installer_UnableToBackupPackageFile, releaseToBeInstalled.Name));
                        }
                        trackers.Add(tracker);

                        if (!Utils.TrySaveTextFile(tracker.NDITrackerFullPath, ReleaseFileTracking.Serialize(tracker, Formatting.Indented)))
                        {
                            RecoverPreviousTrackerFiles(trackers);
                            throw new FileRecoveryException(String.Format(Localization.Installer_UnableToBackupPackageFile, releaseToBeInstalled.Name));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each SigModified file that exists after installation, computes its signature and
        /// writes it into the tracker entry for the installed release. Missing files and failed
        /// saves are collected into failedFiles and logged. Returns true only when nothing failed,
        /// including when there are no modified files.
        /// </summary>
        public bool TryUpdatePostInstallRecovery(Zarf1NdiRollback rollback,
            IRelease releaseInstalled,
            out List<string> failedFiles)
        {
            // Assigned before the null check, so the out value is set even on the path that
            // throws.
            failedFiles = new List<string>();
            if (rollback == null)
            {
                throw new ArgumentNullException("rollback");
            }

            if (rollback.SigModified != null && rollback.SigModified.Any())
            {
                // Declared once, but reloaded for each existing file, so no state carries over
                // between files.
                ReleaseFileTracking backupTracker = null;
                foreach (var filename in rollback.SigModified)
                {
                    var expandedFile = CommandExpander.ExpandMugenTokensAndWindowsEnvironment(FullEnvironmentName, releaseInstalled, filename);
                    // Checks the token-expanded path. A file that is absent after installation
                    // counts as a failure.
                    if (File.Exists(expandedFile))
                    {
                        backupTracker = ReleaseFileTracking.Load(EnvironmentInfo, releaseInstalled, filename);
                        var fileRecord = new FileRecord(expandedFile);
                        var signature = fileRecord.CalculatedSignature;
                        backupTracker.TryUpdateBinaryEntrySignature(releaseInstalled.Id, signature);
                        if (!Utils.TrySaveTextFile(backupTracker.NDITrackerFullPath, ReleaseFileTracking.Serialize(backupTracker, Formatting.Indented)))
                        {
                            failedFiles.Add(filename);
                        }
                    }
                    else
                    {
                        failedFiles.Add(filename);
                    }
                }
            }

            // All failures are joined one per line into a single logged FileRecoveryException. The
            // return value still reports them.
            if (failedFiles.Any())
            {
                var txt = String.Join(Environment.NewLine, failedFiles);
                var ex = new FileRecoveryException(txt);
                Logger.Instance.Log(ex, true);
            }

            if (failedFiles.Count == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes each collected tracker back to its NDITrackerFullPath from its in-memory state,
        /// passing 2 to TrySaveTextFile. The save results are ignored, so this never throws for a
        /// failed write.
        /// </summary>
        private void RecoverPreviousTrackerFiles(List<ReleaseFileTracking> trackers)
        {
            foreach (var tracker in trackers)
            {
                Utils.TrySaveTextFile(tracker.NDITrackerFullPath, ReleaseFileTracking.Serialize(tracker, Formatting.Indented), 2);
            }
        }
    }
}
