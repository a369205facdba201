/*
 * Moves legacy ".ndi" tracking files out of an environment's installation folder into a tracking
 * folder derived from the environment's Id, then deletes the originals and the emptied ".ndi"
 * folders. CheckAndMigrateIfNeeded, or its async wrapper on a thread-pool task, first asks
 * NeedsMigration whether an ".ndi" folder sits at the installation root. If it does, it runs
 * TryMigration under a mutex shared by all callers in this process, and TryMigration counts,
 * copies and then deletes the files. The recursive helpers read static properties that
 * TryMigration sets first, so they depend on that order. MigrationProgress turns per-file reports
 * into percentages for the caller's reporter.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Cyletec.Mugen;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Sums per-file reports into a percentage of the total set by SetFileReporter, which must run
    /// first because Report divides by that total.
    /// </summary>
    public class MigrationProgress : IProgress<int>
    {
        IProgress<int> _reporter;
        long           _totalFileCount;
        long           _reportedFileCount;
        long           _lastPercentage;

        /// <summary>
        /// Resets both counters, so the one shared instance can be reused for each migration.
        /// </summary>
        public void SetFileReporter(long totalFileCount, IProgress<int> reporter)
        {
            _totalFileCount    = totalFileCount;
            _reporter          = reporter;
            _reportedFileCount = 0;
            _lastPercentage    = 0;
        }

        /// <summary>
        /// Implemented explicitly, so it is reachable only through an IProgress&lt;int&gt;
        /// reference, which is how TrackingMigration passes it.
        /// </summary>
        void IProgress<int>.Report(int value)
        {
            _reportedFileCount += value;
            // Integer division: with a total of 200, three reports give 300 / 200 = 1 percent.
            long newPercentage = ((100 * _reportedFileCount) / _totalFileCount);
            // Forwards only when the value has moved more than one point past the last forwarded
            // one. From 0, a 1 is held back and a 2 is sent, so a final 100 is sent only if the
            // last sent value was 98 or lower.
            if (newPercentage - _lastPercentage > 1)
            {
                _lastPercentage = newPercentage;
                _reporter?.Report((int)newPercentage);
            }
        }
    }

    public static class TrackingMigration
    {
        #region Private Fields

        /// <summary>
        /// Unnamed mutex guarding the static state below; WaitOne waits without a timeout. A mutex
        /// must be released by the thread that took it, so each lock and unlock pair sits in one
        /// synchronous method's try/finally.
        /// </summary>
        static Mutex           envRootLock = new Mutex();
        /// <summary>
        /// Restarted on every lock, so the time logged after a migration counts from the lock taken
        /// in CheckAndMigrateIfNeeded.
        /// </summary>
        static Stopwatch       envRootLockTimer = new Stopwatch();
        /// <summary>
        /// One instance for all migrations; TryMigration resets it with the new file total before
        /// copying starts.
        /// </summary>
        static MigrationProgress overallProgress = new MigrationProgress();

        #endregion Private Fields

        #region Private Properties
        /// <summary>
        /// Full path of "&lt;installation&gt;/.ndi". DeleteTrackingDirectory compares against it to
        /// leave the root for CheckAndMigrateIfNeeded to remove.
        /// </summary>
        private static string LegacyTrackingRootMark { get; set; }

        private static string SourceRoot { get; set; }
        private static string TrackingRoot { get; set; }
        private static string EnvironmentName { get; set; }

        #endregion Private Properties

        #region Private Methods
        /// <summary>
        /// Ordinal, case-sensitive match on the last path segment, so only a folder named exactly
        /// ".ndi" counts.
        /// </summary>
        private static bool IsTrackingDirectory(string path)
        {
            return String.Equals(Path.GetFileName(path), ".ndi");
        }
        /// <summary>
        /// Matches by extension, so "user.ntsl.ndi" counts and a folder named ".ndi" does not.
        /// </summary>
        private static bool IsTrackingFile(string path)
        {
            return String.Equals(Path.GetExtension(path), ".ndi");
        }

        private static void LockEnvRoot()
        {
            envRootLockTimer.Restart();
            envRootLock.WaitOne();
        }
        private static void UnlockEnvRoot()
        {
            envRootLock.ReleaseMutex();
            envRootLockTimer.Stop();
        }

        #endregion Private Methods

        #region Public Methods

        //----------------------------------------------------------------
        public static bool NeedsMigration(IEnvironmentInfo envInfo)
        {
            LockEnvRoot();
            try
            {
                string envRootFolder = envInfo.GetInstallationPath();
                LegacyTrackingRootMark = Path.Combine(envRootFolder, ".ndi");
                return FileSystemUtils.DirectoryExists(LegacyTrackingRootMark);
            }
            catch (Exception e)
            {
                // We want to throw back a user-safe environment name and exception ('e' will be shown to devs, 'eX' to users)
                string eX = string.Format(Localization.App_UnhandledExceptionText, Logger.Instance.LogFilePath);
                // Any failure, including a missing installation path, becomes a MugenException
                // that carries the environment name and the original message.
                throw new MugenException(eX + "\n\n'" + envInfo.Name + "' - " + Localization.Installer_TrackerMigrationFailed + ": \n\n" + e.Message);
            }
            finally
            {
                UnlockEnvRoot();
            }
        }

        /// <summary>
        /// Runs the synchronous version on a pool thread, so the mutex is taken and released on
        /// that same thread.
        /// </summary>
        public static async Task<bool> CheckAndMigrateIfNeededAsync(IEnvironmentInfo envInfo, IProgress<int> progress = null)
        {
            return await Task.Run(delegate ()
            {
                return CheckAndMigrateIfNeeded(envInfo, progress);
            });
        }
        //----------------------------------------------------------------
        public static bool CheckAndMigrateIfNeeded(IEnvironmentInfo envInfo, IProgress<int> progress = null)
        {
            bool success = true;
            // NeedsMigration takes and releases the lock itself. With no legacy folder, this
            // returns true without touching anything.
            if (NeedsMigration(envInfo))
            {
                LockEnvRoot();
                try
                {
                    // Recomputed under this lock from this envInfo before TryMigration and the
                    // delete below use it.
                    LegacyTrackingRootMark = Path.Combine(envInfo.GetInstallationPath(), ".ndi");
                    // may throw exceptions so we'll keep the tracking structures
                    success = TryMigration(envInfo, progress);
                    if(success)
                    { 
                        // if we made it this far, we can delete the old tracking structures
                        success = FileSystemUtils.SafeDirectoryDelete(LegacyTrackingRootMark);
                    }

                    if (success)
                    {
                        // Milliseconds divided by 1000.0 keep the fraction, so 2500 ms logs as 2.5
                        // seconds.
                        Logger.Instance.Log(string.Format("Migration of legacy environment [{0}] took {1} seconds", SourceRoot, envRootLockTimer.ElapsedMilliseconds / 1000.0), ErrorLevel.InformSilent, true);
                    }
                    else
                    {
                        Logger.Instance.Log(string.Format("Migration of legacy environment [{0}] failed", SourceRoot), ErrorLevel.InformSilent, true);
                    }
                }
                catch (Exception e)
                {
                    success = false;
                    // The same ID goes on the title entry and the exception entry, so the two can
                    // be matched in the log.
                    Guid MessageID = Guid.NewGuid();
                    // If the legacy folder is already gone despite the failure, the user gets a
                    // warning rather than a failure. The exception is still thrown in both
                    // branches.
                    if (!FileSystemUtils.DirectoryExists(LegacyTrackingRootMark))
                    {
                        Logger.Instance.Log(Localization.App_UnhandledExceptionTitle, MessageID, null, ErrorLevel.Warning, true, true);
                        Logger.Instance.Log(e, MessageID, null, true);
                        throw new MugenException(string.Format(Localization.Installer_TrackerMigrationWarningMessage, envInfo.Name, Logger.Instance.LogFilePath));
                    }
                    else
                    {
                        Logger.Instance.Log(Localization.App_UnhandledExceptionTitle, MessageID, null, ErrorLevel.IgnoreSilent, true, true);
                        Logger.Instance.Log(e, MessageID, null, true);
                        // We want to throw back a user-safe environment name and exception ('e' will be shown to devs, 'eX' to users)
                        string eX = string.Format(Localization.App_UnhandledExceptionText, Logger.Instance.LogFilePath);
                        throw new MugenException(eX + "\n\n'" + envInfo.Name + "' - " + Localization.Installer_TrackerMigrationFailed + ": \n\n" + e.Message);
                    }
                }
                finally
                {
                    UnlockEnvRoot();
                }
            }
            return success;
        }
        //----------------------------------------------------------------
        static bool TryMigration(IEnvironmentInfo envInfo, IProgress<int> progress = null)
        {
            SourceRoot = envInfo.GetInstallationPath();
            EnvironmentName = envInfo.Name;
            // Destination root comes from the environment's Id through Utils, not from the
            // installation path.
            TrackingRoot = Utils.NDIInstallationTrackingEnvironmentFolder(envInfo.Id);

            // If the destination cannot be created, nothing is copied and the legacy folder is
            // kept.
            if (!FileSystemUtils.SafeDirectoryCreate(TrackingRoot))
            {
                return false;
            }
            else
            {
                // We only do one pass of copying files - so the count of files to process fully is double the files in the original filesystem structure (copy, delete)
                long fileCountToProcess = 2 * CountMigrationFiles(SourceRoot);

                // We overwrite the whole thing with our new count - it's not a hierarchy
                overallProgress.SetFileReporter(fileCountToProcess, progress);

                // All copies finish before any delete, so a copy failure leaves every original in
                // place.
                if (!MigrateTrackingDirectory(SourceRoot, overallProgress))
                {
                    return false;
                }

                if (!CleanLegacyTrackingDirectory(SourceRoot, overallProgress))
                {
                    return false;
                }
            }
            return true;
        }
        //----------------------------------------------------------------
        static long CountMigrationFiles(string thisDirectory)
        {
            long filesToMigrate = 0;
            // GetFiles is not recursive; the loop below recurses to reach nested folders. The
            // counted total must match the files visited by the copy and clean passes for the
            // percentage to reach 100.
            foreach (string file in Directory.GetFiles(thisDirectory))
            {
                if (IsTrackingFile(file))
                {
                    filesToMigrate++;
                }
            }

            foreach (string subdir in Directory.GetDirectories(thisDirectory))
            {
                filesToMigrate += CountMigrationFiles(subdir);
            }
            return filesToMigrate;
        }

        //----------------------------------------------------------------
        static bool MigrateTrackingDirectory(string thisDirectory, IProgress<int> progress = null)
        {
            // Stops at the first failed copy; files already copied stay at the destination.
            foreach (string file in Directory.GetFiles(thisDirectory))
            {
                if (IsTrackingFile(file))
                {
                    if (!MigrateTrackingFile(file, progress))
                    {
                        return false;
                    }
                }
            }

            foreach (string subdir in Directory.GetDirectories(thisDirectory))
            {
                if (!MigrateTrackingDirectory(subdir, progress))
                {
                    return false;
                }
            }
            return true;
        }
        //----------------------------------------------------------------
        static bool MigrateTrackingFile(string sourceFile, IProgress<int> progress = null)
        {
            // migrate the tracking file
            // 1. all legacy .ndi files go under the [EnvRoot]/.ndi/Tracking/[EnvName]/
            // 2. Local .ndi files map directly to that structure (user.ntsl.ndi -> {.ndi}/Tracking/Example/user.ntsl)
            // 3. System .ndi files also map to their Environment (system.ntsl.ndi -> {.ndi}/Tracking/Example/system.ntsl)

            string destFile = sourceFile.Replace(SourceRoot, TrackingRoot);
            destFile = destFile.Replace("\\.ndi", "");       // no matter in packageRootFolder or ownersFolder the environment folder should be one step outside of ".ndi\"
            // A false result stops the whole copy pass, and no progress is reported for this file.
            if (!FileSystemUtils.SafeFileCopy(sourceFile, destFile, true))
            {
                return false;
            }
            // only process a file to update the progress event
            progress?.Report(1);

            return true;
        }
        //----------------------------------------------------------------
        static bool CleanLegacyTrackingDirectory(string thisDirectory, IProgress<int> progress = null)
        {
            // Second pass, run only after every copy has succeeded.
            foreach (string file in Directory.GetFiles(thisDirectory))
            {
                if (IsTrackingFile(file))
                {
                    if (!DeleteTrackingFile(file, progress))
                    {
                        return false;
                    }
                }
            }

            foreach (string subdir in Directory.GetDirectories(thisDirectory))
            {
                if (!CleanLegacyTrackingDirectory(subdir, progress))
                {
                    return false;
                }

                // The subfolder is cleaned first, depth-first, so a ".ndi" folder's tracking files
                // are gone before removing it is tried. Folders with other names are kept.
                if (IsTrackingDirectory(subdir))
                {
                    if (!DeleteTrackingDirectory(subdir))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        //----------------------------------------------------------------
        static bool DeleteTrackingFile(string sourceFile, IProgress<int> progress = null)
        {
            // only process a file to update the progress event
            progress?.Report(1);

            // Progress was counted before this call, so a failed delete still advances the
            // percentage before the pass stops.
            return FileSystemUtils.SafeFileDelete(sourceFile, 1);
        }
        //----------------------------------------------------------------
        static bool DeleteTrackingDirectory(string directoryName)
        {
            // Exact string comparison, which matches because GetDirectories on SourceRoot yields
            // the same Path.Combine form used to build the mark.
            if (String.Equals(directoryName, LegacyTrackingRootMark))
            {
                return true;    // we are recursively purging the tracking directory and deleting the last element is a bad thing
            }

            // Only an empty folder is removed, so a ".ndi" subfolder that still holds non-tracking
            // files is left in place.
            return FileSystemUtils.SafeDirectoryDeleteIfEmpty(directoryName, false);
        }

        #endregion Public Methods
    }
}
