using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Cyletec.DevInterface.DirScanner;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Infrastructure;
using Cyletec.Zarf.v1;

namespace Cyletec.Mugen
{   
    /// <summary>
    /// Object responsible for managing the Tracking structured data of all files touched by NDI during an NDI Environment (release) installation
    /// </summary>
    public class EnvironmentTrackingManager : IEnvironmentTrackingManager
    {
        private const string TEMP_SIGNATURE = "TEMPSIGNATURE.001";

        private string _componentPath;
        private IEnvironmentInfo _envInfo;
        private readonly IEnvironmentService _environmentService;

        /// <summary>
        /// Default ctor
        /// </summary>
        public EnvironmentTrackingManager(IEnvironmentService environmentService)
        {
            // This constructor only stores the service for the factory methods. Its own
            // environment info stays null and IsNDIComponent stays false.
            _environmentService = environmentService;
        }

        /// <summary>
        /// Ctor
        /// </summary>
        private EnvironmentTrackingManager(IEnvironmentInfo envInfo, bool isNDIComponent)
        {
            _envInfo = envInfo;
            // A null envInfo leaves the component path null. FullEnvironmentName then returns
            // null.
            _componentPath = envInfo == null ? null : envInfo.GetInstallationPath();
            IsNDIComponent = isNDIComponent;
        }

        public bool IsNDIComponent { get; private set; }

        /// <summary>
        /// Factory to create an instance of the Mugen Environment Tracking Manager
        /// </summary>
        public IEnvironmentTrackingManager CreateInstance(IEnvironmentInfo envInfo)
        {
            // Instances created here are never NDI components, so their rollback and preparation
            // steps do touch files.
            return new EnvironmentTrackingManager(envInfo, false);
        }

        /// <summary>
        /// Factory to create an instance of the Mugen Environment Tracking Manager, where the component is an NDI component (e.g. "NDI" root folder or "Devtools" folder)
        /// </summary>
        /// <param name="componentPath">The phyisical path to the NDI component managed</param>
        public IEnvironmentTrackingManager CreateInstanceForNDIComponent(string componentPath)
        {
            // Both null and empty paths throw ArgumentNullException.
            if (string.IsNullOrEmpty(componentPath))
            {
                throw new ArgumentNullException(nameof(componentPath));
            }

            IEnvironmentInfo envInfo = _environmentService.CreateEnvironment();
            // The component path is split into root and name. For example, "C:\X\Devtools" gives
            // Root "C:\X" and Name "Devtools". A trailing separator makes Name empty.
            envInfo.Root = System.IO.Path.GetDirectoryName(componentPath);
            envInfo.Name = System.IO.Path.GetFileName(componentPath);

            return new EnvironmentTrackingManager(envInfo, true);
        }

        public string FullEnvironmentName => _componentPath;

        /// <summary>
        /// Returns instance of the EnvironmentInfo singleton object currently being tracked
        /// </summary>
        public IEnvironmentInfo EnvironmentInfo
        {
            get { return _envInfo; }
        }

        /// <summary>
        /// Gets the combined list of recoverable files from a Zarf1NdiRollback struct instance
        /// </summary>
        /// <param name="rollback">Instance of Zarf1NdiRollback which we to inspect for recoverable files</param>
        /// <returns>Collection of recoverable files</returns>
        private List<string> GetRollbackFiles(Zarf1NdiRollback rollback)
        {
            var files = new List<string>();
            if (rollback != null)
            {
                if (rollback.SigUnchanged != null)
                {
                    foreach (var file in rollback.SigUnchanged)
                    {
                        files.Add(file.Filename);
                    }
                }

                if (rollback.SigModified != null)
                {
                    foreach (var file in rollback.SigModified)
                    {
                        files.Add(file);
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// Gets the combined list of recoverable files from a Zarf1NdiRollback struct instance
        /// </summary>
        /// <param name="rollback">Instance of Zarf1NdiRollback which we to inspect for recoverable files</param>
        /// <returns>Collection of recoverable files</returns>
        private List<string> GetRollbackUntrackedFiles(Zarf1NdiRollback rollback)
        {
            var files = new List<string>();
            if (rollback != null)
            {
                if (rollback.FilesNotTracked != null)
                {
                    rollback.FilesNotTracked.ForEach(
                        (Action<string>)(f =>
                    {
                        files.Add(f);
                    }));
                }
            }

            return files;
        }

        /// <summary>
        /// Executes different actions based on the passed in rollback struct
        /// </summary>
        /// <param name="action">Type of action to take</param>
        /// <param name="rollback">Rollback structure contains all files that can be affected by type of action (delete or recover)</param>
        /// <param name="failedRecover">List of files that could not be recovered (outside which are locked, signifying a problem)</param>
        /// <param name="deleteFileIfRollbackTrackerIsEmpty">True, deletes file at end of operation if rollback tracker file for tracked file is empty</param>
        /// <returns>True, if successful, otherwise, false</returns>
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

            // NDI components are never rolled back file by file. The method reports success with
            // an empty failedRecover and does not touch the disk.
            if (IsNDIComponent)
            {
                return true;
            }

            // Tracked files (unchanged and modified) are processed before the untracked ones. The
            // progress share is shared by both groups.
            var modifiedAndUnchangedFiles = GetRollbackFiles(rollback);
            var notTrackedFiles = GetRollbackUntrackedFiles(rollback);
            var toReturn = true;
            double calculatedPercentComplete = 0d;
            double singleRecoveryValue = 0d;

            if (modifiedAndUnchangedFiles.Any() || notTrackedFiles.Any())
            {
                // Each processed entry, tracked or untracked, adds an equal share of 100. For
                // example, 3 modified or unchanged files plus 1 untracked file give 100 / 4 = 25
                // per file. With no files at all the share stays 0, which avoids dividing by zero,
                // and only the final 100 report is sent.
                singleRecoveryValue = ((float) 100)/(modifiedAndUnchangedFiles.Count + notTrackedFiles.Count);    
            }
            
            foreach (var file in modifiedAndUnchangedFiles)
            {
                if (token.IsCancellationRequested)
                {
                    // Cancelling returns false straight away. Whatever failedRecover holds so far
                    // goes back to the caller, and the final 100% report is never sent.
                    return false;
                }

                var fullFilePath = ReleaseFileTracking.GetTrackedFullFilePath(FullEnvironmentName, releaseUninstalled, file);
                switch (action)
                {
                        case RollbackActionType.Delete:
                            if (File.Exists(fullFilePath))
                            {
                                if (!fullFilePath.SafeFileDelete())
                                {
                                    failedRecover.Add(string.Format("File: {0}  Release: {1}", fullFilePath, releaseUninstalled.Name));
                                    toReturn = false;
                                }
                            }

                            break;
                        case RollbackActionType.Recover:
                            var tracker = ReleaseFileTracking.Load(EnvironmentInfo, releaseUninstalled, file, true);
                            // When the tracker has no entries left and the caller asked for it,
                            // the live file and its tracker are both deleted and nothing is
                            // restored.
                            if (tracker.IsEmpty && deleteFileIfRollbackTrackerIsEmpty)
                            {
                                fullFilePath.SafeFileDelete();
                                tracker.NDITrackerFullPath.SafeFileDelete();
                            }
                            else
                            {
                                var recovered = tracker.TryRestoreFile(releaseUninstalled.Id);
                                // Save runs even when the restore failed, so any change the
                                // restore attempt made to the tracker is still written. Either
                                // failure marks the file as failed.
                                var saved = tracker.Save();
                                if (!recovered || !saved)
                                {
                                    failedRecover.Add(string.Format("File: {0}  Release: {1}", fullFilePath, releaseUninstalled.Name));
                                    toReturn = false;
                                }
                                else
                                {
                                    var trackerPath = tracker.NDITrackerFullPath;
                                    // A successful restore can empty the tracker. In that case the
                                    // file and tracker are removed just as in the empty branch
                                    // above.
                                    if (deleteFileIfRollbackTrackerIsEmpty && tracker.IsEmpty)
                                    {
                                        fullFilePath.SafeFileDelete();
                                        trackerPath.SafeFileDelete();
                                    }

                                    // When the only entry left is user-content tracking, the
                                    // tracker file is removed but the live file stays on disk.
                                    if (tracker.Count == 1 && tracker.HasUserContentTracking)
                                    {
                                        trackerPath.SafeFileDelete();
                                    }
                                }
                            }

                            break;
                }

                calculatedPercentComplete += singleRecoveryValue;
                // Adding the shares one by one can drift slightly above 100 through floating-point
                // rounding, so the running total is capped before it is reported.
                if (calculatedPercentComplete > 100)
                {
                    calculatedPercentComplete = 100;
                }
                if (percentageCompleted != null)
                {
                    // The value is rounded up, so progress never shows less than the work done.
                    // For example, with 3 files the reports are 34, 67 and 100 (from 33.33, 66.67
                    // and 100).
                    percentageCompleted(Convert.ToInt16(Math.Ceiling(calculatedPercentComplete)));
                }
            }

            // Only failures from the modified and unchanged files are logged, and only when
            // ignoreErrors is false. Failures in the untracked loop below reach the caller only
            // through failedRecover and the return value.
            if (failedRecover.Any() && !ignoreErrors)
            {
                var exception = new FileRecoveryException(string.Join(Environment.NewLine, failedRecover));
                Cyletec.Mugen.Logger.Instance.Log(exception, true);
            }

            foreach (var file in notTrackedFiles)
            {
                if (token.IsCancellationRequested)
                {
                    return false;
                }

                bool hasBackupOrPackageTracking = false;
                // Global releases skip the tracker lookup, so their untracked files are always
                // deleted from disk when they exist.
                if (!releaseUninstalled.IsGlobal)
                {
                    hasBackupOrPackageTracking = ReleaseFileTracking.TrackerExists(EnvironmentInfo, releaseUninstalled, file);
                }

                var fullFilePath = ReleaseFileTracking.GetTrackedFullFilePath(FullEnvironmentName,
                    releaseUninstalled, file);
                if (!hasBackupOrPackageTracking)
                {
                    if (File.Exists(fullFilePath))
                    {
                        if (!fullFilePath.SafeFileDelete())
                        {
                            failedRecover.Add(string.Format("File: {0}  Release: {1}", fullFilePath,
                                releaseUninstalled.Name));
                            toReturn = false;
                        }
                    }
                }
                else
                {
                    var tracker = ReleaseFileTracking.Load(EnvironmentInfo, releaseUninstalled, file, true);
                    // The file and its tracker are removed only when no release installation or
                    // backup tracking remains. Otherwise both are left for the release that still
                    // owns them.
                    if (!tracker.HasReleaseInstallationTracking && !tracker.HasBackupTracking)
                    {
                        tracker.TryRemoveAllTrackingEntries();
                        var trackerPath = tracker.NDITrackerFullPath;
                        tracker.EnvironmentFileFullPath.SafeFileDelete();
                        trackerPath.SafeFileDelete();
                    }
                }

                calculatedPercentComplete += singleRecoveryValue;
                if (calculatedPercentComplete > 100)
                {
                    calculatedPercentComplete = 100;
                }
                if (percentageCompleted != null)
                {
                    percentageCompleted(Convert.ToInt16(Math.Ceiling(calculatedPercentComplete)));
                }
            }

            if (percentageCompleted != null)
            {
                percentageCompleted(100);
            }

            return toReturn;
        }

        /// <summary>
        /// Attempts to delete (from disk) a collection of files specified in a Zarf1NdiRollback struct instance
        /// </summary>
        /// <param name="rollback">Struct specifying all files we need to delete/remove references from during a rollback operation</param>
        /// <param name="failedRecover">Output parameter with list of files failed to be recovered (outside of ones that are locked), signifies an error</param>
        /// <param name="ignoreErrors">Ignore logging errors</param>
        /// <returns>True if successful, otherwise, false</returns>
        public bool TryDeleteFiles(Zarf1NdiRollback rollback, IRelease releaseUninstalled, out IList<string> failedRecover, CancellationToken token, bool ignoreErrors = false, InstallUtilities.PercentageReportDelegate percentageCompleted = null)
        {
            if (rollback == null)
            {
                throw new ArgumentNullException(nameof(rollback));
            }

            // Delete removes tracked and untracked files from disk without consulting restore
            // data. The rollback tracker flag is always false here.
            return ExecuteRollbackAction(RollbackActionType.Delete, rollback, releaseUninstalled, false, out failedRecover, token, ignoreErrors, percentageCompleted);
        }

        /// <summary>
        /// Attempts to recover a collection of files specified in a Zarf1NdiRollback struct instance
        /// </summary>
        /// <param name="rollback">Struct specifying all files we need to recover</param>
        /// <param name="failedRecover">Output parameter with list of files failed to be recovered, signifies an error</param>
        /// <param name="deleteFileIfRollbackTrackerIsEmpty">True, deletes file at end of operation if rollback tracker file for tracked file is empty</param>
        /// <returns>True if successful, otherwise, false</returns>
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
                throw new ArgumentNullException(nameof(rollback));
            }

            return ExecuteRollbackAction(
                RollbackActionType.Recover,
                rollback, 
                releaseUninstalled,
                deleteFileIfRollbackTrackerIsEmpty, out failedRecover,
                token,
                ignoreErrors,
                percentageCompleted);
        }

        private enum RollbackActionType
        {
            Recover,
            Delete
        }

        /// <summary>
        /// Determines if the Release object being installed is simply an "Update" for another existing release
        /// </summary>
        /// <remarks>
        /// WARNING: This is not currently a complete implementation, we only check to see if there are any commands that would affect the package ("Layer1")
        ///     This is not an "official" way to see if this is a patch instead of a full release, but at this time we are not persisting the flag (currently solely UI 
        ///     driven) that the user is "updating" the current install vs performing a full install of a new version
        /// </remarks>
        /// <param name="zarfs">List of Zarf package files selected for packaging</param>
        /// <param name="release">The Release object being installed</param>
        /// <returns></returns>
        private bool IsReleasePatch(IList<Zarf.v1.Zarf> zarfs, IRelease release)
        {
            if (zarfs.Any())
            {
                foreach (var zarf in zarfs)
                {
                    foreach (var command in zarf.NdiInstructionsJson.Install.CommandList)
                    {
                        if (command.Handler == Command.HandlerKind.Platform && command.CmdSpecifier.Equals("mergeCopy"))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Performs pre-installation actions necessary to be able to rollback an update to an existing NDI environment (release)
        /// </summary>
        /// <remarks>
        /// We call this method twice.  Once, if the action is an Update, we call this method directly when the
        /// release to be installed doesn't have the previous release as part of the Release family.
        /// Secondly, we call this method if the action is a Rollback/Uninstall.  When action is a Rollback/Uninstall,
        /// we need to simulate what PrepareEnvironmentForReleaseUpdate would do if the release being installed
        /// was part of the previous release familiy.
        /// </remarks>
        public void PrepareEnvironmentForReleaseUpdate(
            IList<Zarf.v1.Zarf> releaseToBeInstalledZarfs,
            IRelease releaseToBeInstalled,
            IRelease previousReleaseInstalled)
        {
            // Null or empty input, or an NDI component, makes this a no-op. No exception is
            // thrown.
            if (releaseToBeInstalled == null || previousReleaseInstalled == null ||
                releaseToBeInstalledZarfs == null || !releaseToBeInstalledZarfs.Any() || IsNDIComponent)
            {
                return;
            }

            IRelease fromRelease = null;
            IRelease toRelease = null;
            IList<Zarf.v1.Zarf> baselineZarfForInstall = null;
            bool isRollback = false;

            // A reinstall or an unknown action needs no tracking migration between releases.
            if (releaseToBeInstalled.Action == InstallerAction.Reinstall || releaseToBeInstalled.Action == InstallerAction.Unknown)
            {
                return;
            }

            if (releaseToBeInstalled.Action == InstallerAction.Update ||
                releaseToBeInstalled.Action == InstallerAction.Dependency)
            {
                toRelease = releaseToBeInstalled;
                fromRelease = previousReleaseInstalled;
                baselineZarfForInstall = releaseToBeInstalledZarfs;
            }
            else if (releaseToBeInstalled.Action == InstallerAction.Rollback ||
                     releaseToBeInstalled.Action == InstallerAction.Uninstall)
            {
                if (previousReleaseInstalled == null)
                {
                    return;
                }
                
                // For rollback and uninstall the direction is reversed. The previously installed
                // release becomes the target, and its zarfs are reloaded from the copy kept in
                // application data instead of being taken from the caller.
                isRollback = true;
                toRelease = previousReleaseInstalled;
                fromRelease = releaseToBeInstalled;
                baselineZarfForInstall =
                    MugenZarfV1Installer.LoadAppDataZarfDeployLogicCopy(toRelease);
            }
            else
            {
                return;
            }

            // Moving to the same release id is a no-op.
            if (fromRelease.Id == toRelease.Id)
            {
                return;
            }

            // When any baseline zarf contains a platform "mergeCopy" install command, the release
            // is treated as a patch and tracking is left unchanged.
            if (IsReleasePatch(baselineZarfForInstall, toRelease))
            {
                return;
            }

            #region Combine Zarf Rollback

            var installedReleaseRollback = GetCombinedRollbackFromInstalledRelease(fromRelease);
            // A rollback is treated as safe only when the combined rollback has no untracked
            // files.
            var isRollbackPrevoulsySafe = !installedReleaseRollback.FilesNotTracked.Any();
            var combinedZarfRollback = GetCombineRollbackFromZarfs(baselineZarfForInstall);
            var isCombinedRollbackSafe = !combinedZarfRollback.FilesNotTracked.Any();

            #endregion

            #region Recovery Lists

            // Leftovers are entries of the installed release that appear in no list of the new
            // release. Additions are entries of the new release that appear in none of the
            // installed release's lists, ignoring the installed FilesDeleted list. Matching is
            // case-insensitive.
            var leftoversList = GetLeftOvers(installedReleaseRollback, combinedZarfRollback);
            var additionsList = GetAdditions(installedReleaseRollback, combinedZarfRollback);
            var filesDeleted = new List<string>();
            var filesToRecoverKeepTrackingList = new List<string>();

            // On update, files the new release deletes are gathered against the installed release.
            // On rollback, the same comparison runs with the arguments swapped, and its result is
            // used to restore state instead.
            if (!isRollback)
            {
                filesDeleted = GetFilesDeleted(installedReleaseRollback, combinedZarfRollback, isRollbackPrevoulsySafe);
            }
            else
            {
                filesToRecoverKeepTrackingList = GetFilesDeleted(combinedZarfRollback, installedReleaseRollback, isCombinedRollbackSafe);
            }
            #endregion

            #region Inline Methods

            var updateTrackAndRecover = new Action<IRelease, IRelease, string, bool, bool>((pRelease, nRelease, filename, isRollbackSafe, deleteFromDisk) =>
            {
                try
                {
                    // The live path and tracker path are both resolved against the release that
                    // owned the file (pRelease).
                    var liveFile = ReleaseFileTracking.GetTrackedFullFilePath(EnvironmentInfo.GetInstallationPath(), pRelease, filename);
                    var trackerFilePath = ReleaseFileTracking.GetTrackerFullFilePath(EnvironmentInfo, pRelease, filename);
                    var folderPath = Path.GetDirectoryName(trackerFilePath);
                    var trackerFileExists = File.Exists(trackerFilePath);
                    // When either the live file or its tracker is missing, the other one is
                    // removed too, so neither is left behind on its own.
                    if (!File.Exists(liveFile) || !trackerFileExists)
                    {
                        liveFile.SafeFileDelete();
                        trackerFilePath.SafeFileDelete();

                        return;
                    }

                    var tracker = ReleaseFileTracking.Load(EnvironmentInfo, pRelease, filename, true);
                    if (tracker == null)
                    {
                        liveFile.SafeFileDelete();

                        return;
                    }

                    // if is not rollback safe, and we have the last install in the sequence equal to the lastLocalReleaseId, remove the last tracking entry
                    // and delete the file from disk as well
                    if (!isRollbackSafe && tracker.ReleaseInstallationSequence != null &&
                        tracker.ReleaseInstallationSequence.Any())
                    {
                        if (tracker.ReleaseInstallationSequence.LastOrDefault().Equals(pRelease.Id))
                        {
                            tracker.TryRemoveFile(pRelease.Id);
                            liveFile.SafeFileDelete();

                            tracker.Save();

                            return;
                        }
                    }

                    // Backup tracking is added only when the last release that installed the file
                    // belongs to the target release's family. Otherwise the tracker is left
                    // untouched.
                    if (!nRelease.Family.ReleaseRefs.Any(g =>
                        g.Equals(tracker.ReleaseInstallationSequence.LastOrDefault())))
                    {
                        return;
                    }

                    string calculatedChecksum = null;

                    // if the user modified the file since the last installation, add UserContent tracking before the Backup tracking
                    if (tracker.IsFileModifiedSinceLastInstallation)
                    {
                        calculatedChecksum = new FileRecord(liveFile).CalculatedSignature;
                        tracker.TryAddPackageTracking(TrackingType.UserContent, nRelease.Id, calculatedChecksum);
                    }

                    calculatedChecksum = new FileRecord(liveFile).CalculatedSignature;

                    tracker.TryAddPackageTracking(TrackingType.Backup, nRelease.Id, calculatedChecksum);

                    tracker.Save();

                    if (deleteFromDisk)
                    {
                        liveFile.SafeFileDelete();
                    }

                }
                catch (MugenException)
                {
                }
            });

            // On rollback, files are restored to the state recorded for fromRelease (the release
            // being rolled back), and the tracker is saved.
            var recoverState = new Action<IRelease, IRelease, string>((pRelease, nRelease, filename) =>
            {
                if (ReleaseFileTracking.TrackerExists(EnvironmentInfo, pRelease, filename))
                {
                    var tracker = ReleaseFileTracking.Load(EnvironmentInfo, pRelease, filename, true);
                    tracker.TryRestoreFile(pRelease.Id);
                    tracker.Save();
                }
            });

            // On update, the Backup entry of the outgoing release is removed for files the new
            // release adds. Other tracking types stay.
            var deleteCurrentTrackingEntry = new Action<IRelease, IRelease, string>((pRelease, nRelease, filename) =>
            {
                if (ReleaseFileTracking.TrackerExists(EnvironmentInfo, pRelease, filename))
                {
                    var tracker = ReleaseFileTracking.Load(EnvironmentInfo, pRelease, filename, true);
                    tracker.TryRemoveTracking(pRelease.Id, TrackingType.Backup);
                    tracker.Save();
                }
            });

            #endregion

            #region Prepare for the Upgrade

            // CompareLists fills only FilesNotTracked, SigModified and SigUnchanged, so the
            // FilesDeleted lists of leftovers and additions stay as the empty lists
            // GetEmptyRollback creates.
            foreach (var filename in leftoversList.FilesDeleted)
            {
                // Leftover files are backed up under toRelease and then deleted from disk, because
                // the new release no longer ships them.
                updateTrackAndRecover.Invoke(fromRelease, toRelease, filename, isRollbackPrevoulsySafe, true);
            }

            foreach (var filename in leftoversList.FilesNotTracked)
            {
                updateTrackAndRecover.Invoke(fromRelease, toRelease, filename, isRollbackPrevoulsySafe, true);
            }

            foreach (var filename in additionsList.FilesDeleted)
            {
                // Files the new release adds or deletes keep their live copy (deleteFromDisk
                // false). Only their tracking is moved forward.
                updateTrackAndRecover.Invoke(fromRelease, toRelease, filename, isRollbackPrevoulsySafe, false);
            }

            foreach (var filename in filesDeleted)
            {
                updateTrackAndRecover.Invoke(fromRelease, toRelease, filename, isRollbackPrevoulsySafe, false);
            }

            foreach (var filename in leftoversList.SigModified)
            {
                updateTrackAndRecover.Invoke(fromRelease, toRelease, filename, isRollbackPrevoulsySafe, true);
            }

            foreach (var file in leftoversList.SigUnchanged)
            {
                updateTrackAndRecover.Invoke(fromRelease, toRelease, file.Filename, isRollbackPrevoulsySafe, true);
            }

            // A rollback restores state and returns here, so the backup entries are never removed
            // on that path.
            if (isRollback)
            {
                foreach (var filename in filesToRecoverKeepTrackingList)
                {
                    recoverState.Invoke(fromRelease, toRelease, filename);
                }

                foreach (var filename in additionsList.SigModified)
                {
                    recoverState.Invoke(fromRelease, toRelease, filename);
                }

                foreach (var file in additionsList.SigUnchanged)
                {
                    recoverState.Invoke(fromRelease, toRelease, file.Filename);
                }

                return;
            }

            foreach (var filename in additionsList.SigModified)
            {
                deleteCurrentTrackingEntry.Invoke(fromRelease, toRelease, filename);
            }

            foreach (var file in additionsList.SigUnchanged)
            {
                deleteCurrentTrackingEntry.Invoke(fromRelease, toRelease, file.Filename);
            }
            #endregion
        }

        private List<string> GetFilesDeleted(Zarf1NdiRollback baseline, Zarf1NdiRollback toCompare, bool isRollbackSafe)
        {
            var deletedFilesList = new List<string>();
            foreach (var entry in toCompare.FilesDeleted)
            {
                if (isRollbackSafe && (baseline.FilesNotTracked.Any(f => f.Equals(entry, StringComparison.InvariantCultureIgnoreCase))) || ((baseline.SigModified.Any(f => f.Equals(entry, StringComparison.InvariantCultureIgnoreCase))) ||
                        baseline.SigUnchanged.Any(f => f.Filename.Equals(entry, StringComparison.InvariantCultureIgnoreCase))))
                {
                    deletedFilesList.Add(entry);
                }
            }

            foreach (var entry in baseline.SigModified)
            {
                if (isRollbackSafe)
                {
                    IsFileInAnyRollbackList(entry, toCompare);
                }
            }

            foreach (var entry in baseline.SigUnchanged)
            {
                if (isRollbackSafe)
                {
                    IsFileInAnyRollbackList(entry.Filename, toCompare);
                }
            }

            return deletedFilesList;
        }

        private Zarf1NdiRollback GetDifferenceFromBaseline(Zarf1NdiRollback baseline, Zarf1NdiRollback toCompare)
        {
            var returnList = GetEmptyRollback();
            if (baseline.FilesDeleted != null)
            {
                var sessionDeletedFiles = baseline.FilesDeleted.Where(f => toCompare.FilesDeleted == null || !toCompare.FilesDeleted.Any(f2 => f2.Equals(f, StringComparison.InvariantCultureIgnoreCase))).ToList();
                returnList.FilesDeleted = sessionDeletedFiles;
            }

            if (baseline.FilesNotTracked != null)
            {
                var sessionDeletedFiles = baseline.FilesNotTracked.Where(f => toCompare.FilesNotTracked == null || !toCompare.FilesNotTracked.Any(f2 => f2.Equals(f, StringComparison.InvariantCultureIgnoreCase))).ToList();
                returnList.FilesNotTracked = sessionDeletedFiles;
            }

            if (baseline.SigModified != null)
            {
                var sessionModified =baseline.SigModified.Where(f => toCompare.SigModified == null || !toCompare.SigModified.Any(f2 => f2.Equals(f, StringComparison.InvariantCultureIgnoreCase))).ToList();
                returnList.SigModified = sessionModified;
            }

            if (baseline.SigUnchanged != null)
            {
                var sessionUnchanged = baseline.SigUnchanged.Where(f => toCompare.SigUnchanged == null || !toCompare.SigUnchanged.Any(f2 => f2.Filename.Equals(f.Filename, StringComparison.InvariantCultureIgnoreCase))).ToList();
                returnList.SigUnchanged = sessionUnchanged;
            }

            return returnList;
        }

        /// <summary>
        /// Names are compared case-insensitively. With ignoreFilesDeletedList set, a name that
        /// appears only in FilesDeleted does not count as present.
        /// </summary>
        private bool IsFileInAnyRollbackList(string file, Zarf1NdiRollback rollback, bool ignoreFilesDeletedList = false)
        {
            if (!ignoreFilesDeletedList && rollback.FilesDeleted != null &&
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

        private Zarf1NdiRollback GetLeftOvers(Zarf1NdiRollback installedVersion,
            Zarf1NdiRollback newVersion)
        {
            return CompareLists(installedVersion, newVersion, false);
        }

        /// <summary>
        /// Keeps each baseline entry that appears in no list of toCompare. The FilesDeleted list of
        /// the result is always empty.
        /// </summary>
        private Zarf1NdiRollback CompareLists(Zarf1NdiRollback baseline, Zarf1NdiRollback toCompare,
            bool ignoreFilesDeletedList)
        {
            var returnList = GetEmptyRollback();
            if (baseline.FilesNotTracked != null)
            {
                var notTrackedList = baseline.FilesNotTracked
                    .Where(f => !IsFileInAnyRollbackList(f, toCompare, ignoreFilesDeletedList)).ToList();
                returnList.FilesNotTracked = notTrackedList;
            }

            if (baseline.SigModified != null)
            {
                var szModifiedList =
                    baseline.SigModified.Where(f => !IsFileInAnyRollbackList(f, toCompare, ignoreFilesDeletedList))
                        .ToList();

                returnList.SigModified = szModifiedList;
            }

            if (baseline.SigUnchanged != null)
            {
                var sziUnchangedList =
                    baseline.SigUnchanged.Where(e => !IsFileInAnyRollbackList(e.Filename, toCompare, ignoreFilesDeletedList))
                        .ToList();
                returnList.SigUnchanged = sziUnchangedList;
            }

            return returnList;
        }

        private Zarf1NdiRollback GetAdditions(Zarf1NdiRollback installedVersion,
            Zarf1NdiRollback newVersion)
        {
            return CompareLists(newVersion, installedVersion, true);
        }

        private Zarf1NdiRollback GetCombinedRollbackFromInstalledRelease(IRelease release)
        {
            var zarfs =
                    MugenZarfV1Installer.LoadAppDataZarfDeployLogicCopy(release);
            return GetCombineRollbackFromZarfs(zarfs);

        }

        /// <summary>
        /// Every list is created empty, so callers can enumerate the result without null checks.
        /// </summary>
        private Zarf1NdiRollback GetEmptyRollback()
        {
            return new Zarf1NdiRollback()
            {
                FilesDeleted = new List<string>(),
                FilesNotTracked = new List<string>(),
                SigModified = new List<string>(),
                SigUnchanged = new List<FileInventory>()
            };
        }

        /// <summary>
        /// Merges the rollback lists of all zarfs. Duplicate strings are dropped with exact,
        /// case-sensitive matching. SigUnchanged entries are deduplicated with FileInventory's own
        /// equality. Zarfs without rollback data are skipped. Null or empty input gives empty
        /// lists, never null.
        /// </summary>
        private Zarf1NdiRollback GetCombineRollbackFromZarfs(IList<Zarf.v1.Zarf> zarfs)
        {
            var returnList = GetEmptyRollback();
            if (zarfs == null || !zarfs.Any())
            {
                return returnList;
            }

            foreach (Zarf.v1.Zarf zarf in zarfs)
            {
                if (zarf.NdiRollbackJson != null)
                {
                    if (zarf.NdiRollbackJson.FilesDeleted != null && zarf.NdiRollbackJson.FilesDeleted.Any())
                    {
                        zarf.NdiRollbackJson.FilesDeleted.ForEach(f =>
                        {
                            if (!returnList.FilesDeleted.Contains(f))
                            {
                                returnList.FilesDeleted.Add(f);
                            }
                        });
                    }

                    if (zarf.NdiRollbackJson.FilesNotTracked != null && zarf.NdiRollbackJson.FilesNotTracked.Any())
                    {
                        zarf.NdiRollbackJson.FilesNotTracked.ForEach(f =>
                        {
                            if (!returnList.FilesNotTracked.Contains(f))
                            {
                                returnList.FilesNotTracked.Add(f);
                            }
                        });
                    }

                    if (zarf.NdiRollbackJson.SigModified != null && zarf.NdiRollbackJson.SigModified.Any())
                    {
                        zarf.NdiRollbackJson.SigModified.ForEach(f =>
                        {
                            if (!returnList.SigModified.Contains(f))
                            {
                                returnList.SigModified.Add(f);
                            }
                        });
                    }

                    if (zarf.NdiRollbackJson.SigUnchanged != null && zarf.NdiRollbackJson.SigUnchanged.Any())
                    {
                        zarf.NdiRollbackJson.SigUnchanged.ForEach(e =>
                        {
                            if (!returnList.SigUnchanged.Contains(e))
                            {
                                returnList.SigUnchanged.Add(e);
                            }
                        });
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Creates a recovery point for the NDI environment before the package installation begins
        /// </summary>
        /// <remarks>
        /// In this context, the "environment" might contain more than install packages for the NDI release (e.g. DevTools).  This method
        /// is used to "pin" the original file versions in the event of rollback due to errors in the installer (hence "PreInstall")
        /// </remarks>
        /// <param name="rollback">Zarf1NdiRollback struct containing a description of package affected files</param>
        public void CreatePreInstallRecovery(Zarf1NdiRollback rollback, IRelease releaseToBeInstalled)
        {
            if (rollback == null)
            {
                throw new ArgumentNullException(nameof(rollback));
            }

            var backupsCreated = new List<ReleaseFileTracking>();
            if (rollback.SigUnchanged != null && rollback.SigUnchanged.Any())
            {
                foreach (var file in rollback.SigUnchanged)
                {
                    // Null entries and blank names are skipped, not treated as errors.
                    if (file==null  || string.IsNullOrWhiteSpace(file.Filename))
                    {
                        continue;
                    }

                    var expandedPath = CommandExpander.ExpandMugenTokensAndWindowsEnvironment(FullEnvironmentName, releaseToBeInstalled, file.Filename).StripQuotes();
                    var tracker = ReleaseFileTracking.Load(EnvironmentInfo, releaseToBeInstalled, file.Filename, true);
                    // Unchanged files are tracked with the signature from the package. Modified
                    // files below get TEMP_SIGNATURE, which TryUpdatePostInstallRecovery later
                    // replaces with the calculated signature of the installed file.
                    if (!tracker.TryAddPackageTracking(TrackingType.ReleaseInstallation, releaseToBeInstalled.Id,
                        file.Signature))
                    {
                        // On any failure, every tracker collected so far is written back and a
                        // FileRecoveryException stops the installation. Files after the failing
                        // one are not processed.
                        RecoverPreviousTrackerFiles(backupsCreated);
                        throw new FileRecoveryException(string.Format(Localization.Installer_UnableToBackupPackageFile, releaseToBeInstalled.Name));
                    }

                    // The tracker is added to the list before it is saved, so a tracker whose save
                    // fails is still passed to RecoverPreviousTrackerFiles.
                    backupsCreated.Add(tracker);

                    if (!FileSystemUtils.TrySaveTextFile(tracker.NDITrackerFullPath, ReleaseFileTracking.Serialize(tracker, Formatting.Indented), 1))
                    {
                        RecoverPreviousTrackerFiles(backupsCreated);
                        throw new FileRecoveryException(string.Format(Localization.Installer_UnableToBackupPackageFile, releaseToBeInstalled.Name));
                    }
                }
            }

            if (rollback.SigModified != null && rollback.SigModified.Any())
            {
                foreach (var file in rollback.SigModified)
                {
                    if (string.IsNullOrWhiteSpace(file))
                    {
                        continue;
                    }

                    var expandedPath =
                        CommandExpander.ExpandMugenTokensAndWindowsEnvironment(FullEnvironmentName, releaseToBeInstalled, file).StripQuotes();
                    var tracker = ReleaseFileTracking.Load(EnvironmentInfo, releaseToBeInstalled, file, true);
                    if (!tracker.TryAddPackageTracking(TrackingType.ReleaseInstallation, releaseToBeInstalled.Id,
                        TEMP_SIGNATURE))
                    {
                        RecoverPreviousTrackerFiles(backupsCreated);
                        throw new FileRecoveryException(string.Format(Localization.Installer_UnableToBackupPackageFile, releaseToBeInstalled.Name));
                    }

                    backupsCreated.Add(tracker);

                    if (!FileSystemUtils.TrySaveTextFile(tracker.NDITrackerFullPath, ReleaseFileTracking.Serialize(tracker, Formatting.Indented), 1))
                    {
                        RecoverPreviousTrackerFiles(backupsCreated);
                        throw new FileRecoveryException(string.Format(Localization.Installer_UnableToBackupPackageFile, releaseToBeInstalled.Name));
                    }
                }
            }
        }

        /// <summary>
        /// Updates recovery points for files modified during an NDI environment (release) installation (e.g. the user is updating an existing install at a later point)
        /// </summary>
        /// <remarks>
        /// Think of the primary key in this case as the "initial file content" and initial "signature "fingerprint". The active tracking entries for each file that is previously installed ... signatures that describe the modifications
        /// that were made ... is used as a roadmap of all files that have changed between the initial state (SigUnchanged) and final state (SigModified).  We have to track the "dirty" (SigModified) signature in the release
        /// tracking array so we can determine if the package is affected by a rollback of the current environment or not.
        /// </remarks>
        public bool TryUpdatePostInstallRecovery(Zarf1NdiRollback rollback, IRelease releaseInstalled, out List<string> failedFiles)
        {
            failedFiles = new List<string>();

            if (rollback == null)
            {
                throw new ArgumentNullException(nameof(rollback));
            }

            // Only modified files get new signatures. Unchanged files keep the signature recorded
            // before installation.
            if (rollback.SigModified != null && rollback.SigModified.Any())
            {
                ReleaseFileTracking tracker = null;
                foreach (var file in rollback.SigModified)
                {
                    var expandedPath =
                        CommandExpander.ExpandMugenTokensAndWindowsEnvironment(FullEnvironmentName, releaseInstalled, file);
                    // A modified file missing after installation counts as a failure, just like a
                    // tracker that cannot be saved.
                    if (File.Exists(expandedPath))
                    {
                        tracker = ReleaseFileTracking.Load(EnvironmentInfo, releaseInstalled, file, true);
                        var content = new FileRecord(expandedPath);
                        var checksum = content.CalculatedSignature;
                        // This replaces the TEMP_SIGNATURE placeholder written before installation
                        // with the signature calculated from the installed file.
                        tracker.TryUpdateBinaryEntrySignature(releaseInstalled.Id, checksum);
                        if (!FileSystemUtils.TrySaveTextFile(tracker.NDITrackerFullPath, ReleaseFileTracking.Serialize(tracker, Formatting.Indented), 1))
                        {
                            failedFiles.Add(file);
                        }
                    }
                    else
                    {
                        failedFiles.Add(file);
                    }
                }
            }

            // All failures are logged together as one exception. The method still returns
            // normally, with false.
            if (failedFiles.Any())
            {
                string errorAppend = String.Join(Environment.NewLine, failedFiles);
                Cyletec.Mugen.Logger.Instance.Log(new FileRecoveryException(errorAppend), true);
            }

            if (failedFiles.Count != 0)
            {
                return false;
            }

            return true;
        }

        private void RecoverPreviousTrackerFiles(List<ReleaseFileTracking> trackers)
        {
            foreach (var tracker in trackers)
            {
                FileSystemUtils.TrySaveTextFile(tracker.NDITrackerFullPath, ReleaseFileTracking.Serialize(tracker, Formatting.Indented), 2);
            }
        }
    }
}
