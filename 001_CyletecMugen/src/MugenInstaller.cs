using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Cyletec.NDI.App.Utilities;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Localization;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Mugen8 version of the Installer - uses ZIP to extract the file, ordering not guaranteed
    /// </summary>
    public class MugenInstaller : MugenInstallerBase
    {
        /// <summary>
        /// Get the maximum installation path length
        /// </summary>
        /// <param name="environment">Environment to which package is installed</param>
        /// <param name="release">Release being installed</param>
        /// <returns></returns>
        public override int GetInstallationMaxPathLen(IEnvironmentInfo environment , IRelease release )
        {
            var deepestPath = release.DeepestPathLength;

            var installationDir = 0;
            // Global, rooted or macro-bearing install directories are expanded as tokens against
            // the install path; otherwise the relative directory is appended to it.
            if (release.IsGlobal || Path.IsPathRooted(release.InstallDirectory) || CommandExpander.MACROS.Any(macro => release.InstallDirectory.Contains(macro)))
            {
                // Length is measured after token and environment variable expansion, since that is
                // the real on-disk path.
                installationDir = CommandExpander.ExpandWindowsEnvironmentVariables(CommandExpander.ExpandMugenTokens(environment.GetInstallationPath(), release, release.InstallDirectory)).Length;
            }
            else
            {
                string expandedEnvironmentVariablePath = CommandExpander.ExpandWindowsEnvironmentVariables(release.InstallDirectory);
                // E.g. a 20-char install path joined with a 10-char relative dir gives 31 (one
                // separator) plus the deepest path length plus one.
                installationDir = System.IO.Path.Combine(environment.GetInstallationPath(), expandedEnvironmentVariablePath).Length;
            }

            // Add one for the potential slash
            return installationDir + deepestPath + 1;
        }
        #region IInstaller Members

        /// <summary>
        /// Method to Load Environement Meta Data
        /// </summary>
        /// <param name="configuration">Configuration </param>
        /// <param name="progress">Progress </param>
        public override void LoadEnvironmentMetadata(FileEnvironmentImportConfiguration configuration, Cyletec.NDI.Utilities.IProgress<int, string> progress)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Method to Export Environemnt
        /// </summary>
        /// <param name="configuration">Configuration </param>
        /// <param name="progress">Progress </param>
        public override void ExportEnvironment(FileEnvironmentExportConfiguration configuration, Cyletec.NDI.Utilities.IProgress<int, string> progress)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Method to Import Environment
        /// </summary>
        /// <param name="configuration">Configuration </param>
        /// <param name="progress">Progress </param>
        public override void ImportEnvironment(FileEnvironmentImportConfiguration configuration, Cyletec.NDI.Utilities.IProgress<int, string> progress)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Search User Modified Files Async
        /// </summary>
        /// <param name="pkg">Package being Installed</param>
        /// <returns>Task List of strings</returns>
        public override Task<List<string>> SearchUserModifiedFilesAsync(IRelease pkg)
        {
            // Always reports no user-modified files for this package format.
            return Task.Run(() => { return new List<string>(); });
        }

        /// <summary>
        /// Get Pre Install Release Instructions Async
        /// </summary>
        /// <param name="pkg">Package being Installed</param>
        /// <returns>Task List of strings</returns>
        public override Task<List<string>> GetPreInstallReleaseInstructionsAsync(IRelease pkg)
        {
            return Task.FromResult(new List<string>());
        }

        /// <summary>
        /// Get POst Install Release Instructions Async
        /// </summary>
        /// <param name="pkg">Package being Installed</param>
        /// <returns>Task List of strings</returns>
        public override Task<List<string>> GetPostInstallReleaseInstructionsAsync(IRelease pkg)
        {
            return Task.FromResult(new List<string>());
        }

        /// <summary>
        /// Post Install
        /// </summary>
        /// <param name="pkg">Package being Installed</param>
        /// <param name="completedHandler">event handler completed </param>
        /// <param name="progressHandler">event handler progress </param>
        public override void PostInstall(IRelease pkg, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler)
        {
            if (progressHandler != null)
            {
                // These steps do nothing for this format, so 100% progress and a successful
                // completion are reported at once.
                progressHandler(this, new ProgressChangedEventArgs(100, this));
            }
            if (completedHandler != null)
            {
                completedHandler(this, new RunWorkerCompletedEventArgs(this, null, false));
            }
        }

        /// <summary>
        /// Pre Install Method
        /// </summary>
        /// <param name="pkg">Package being Installed</param>
        /// <param name="completedHandler">event handler completed </param>
        /// <param name="progressHandler">event handler progress </param>
        public override void PreInstall(IRelease pkg, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler)
        {

            if (progressHandler != null)
            {
                progressHandler(this, new ProgressChangedEventArgs(100, this));
            }
            if (completedHandler != null)
            {
                completedHandler(this, new RunWorkerCompletedEventArgs(this, null, false));
            }
        }

        /// <summary>
        /// Pre Uninstall
        /// </summary>
        /// <param name="pkg">Package being Installed</param>
        /// <param name="completedHandler">event handler completed </param>
        /// <param name="progressHandler">event handler progress </param>
        public override void PreUninstall(IRelease pkg, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler)
        {
            if (progressHandler != null)
            {
                progressHandler(this, new ProgressChangedEventArgs(100, this));
            }
            if (completedHandler != null)
            {
                completedHandler(this, new RunWorkerCompletedEventArgs(this, null, false));
            }
        }

        /// <summary>
        /// Install Release
        /// </summary>
        /// <param name="pkg">Package being Installed</param>
        /// <param name="completedHandler">event handler completed </param>
        /// <param name="progressHandler">event handler progress </param>
        public override void Install(IRelease pkg, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler)
        {
            // Computed before the try so the catch can delete the temp folder on any failure.
            string tempStoragePath = GetTaskTempFolder(pkg);

            try
            {
                // Needed for tracking - don't remove
                this.ValidateProperties(false);

                if (pkg == null)
                {
                    throw new ArgumentNullException("pkg");
                }
                Utils.SafeDirectoryCreate(tempStoragePath);

                // Either we need an install directory or a command
                if (string.IsNullOrEmpty(pkg.Installcmd) && string.IsNullOrEmpty(pkg.InstallDirectory))
                {
                    // A package with neither an install command nor an install directory can't be
                    // installed either way.
                    throw new ArgumentException();
                }
                // Only one background operation per instance; the worker field is cleared only by
                // worker_RunWorkerCompleted.
                lock (this.instanceSyncRoot)
                {
                    if (this.worker != null)
                    {
                        throw new InvalidOperationException(Localization.Installer_ErrorOpInProgress);
                    }
                    else
                    {
                        // Legacy packages don't have installcmd set, but ZARF packages do
                        if (string.IsNullOrEmpty(pkg.Installcmd))
                        {
                            // No install command means a plain archive, which is extracted into
                            // InstallRoot.
                            this.Extract(pkg, completedHandler, progressHandler, SourcePath, tempStoragePath, InstallRoot);
                        }
                        else
                        {
                            this.InvokeExecutable(pkg, completedHandler, progressHandler, pkg.Installcmd, SourcePath, tempStoragePath, InstallRoot);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Clean up the temp installation directory
                Utils.SafeDirectoryDelete(tempStoragePath);
                // The logged exception and the thrown one are separate instances wrapping the same
                // cause.
                InstallerException ie = new InstallerException(e.Message, e);

                Logger.Instance.Log(new InstallerException(e.Message, e), InstallerContext, null, true);

                throw ie;
            }
        }

        /// <summary>
        /// Uninstall Release
        /// </summary>
        /// <param name="pkg">Package being Installed</param>
        /// <param name="mode">Mode of Uninstall</param>
        /// <param name="completedHandler">event handler completed </param>
        /// <param name="progressHandler">event handler progress </param>
        public override void Uninstall(IRelease pkg, UninstallationMode mode, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler)
        {
            try
            {
                if (pkg == null)
                {
                    throw new ArgumentNullException("pkg");
                }

                // Either we need an install directory or a command
                if (string.IsNullOrEmpty(pkg.Uninstallcmd) && string.IsNullOrEmpty(pkg.InstallDirectory))
                {
                    throw new ArgumentException();
                }

                lock (this.instanceSyncRoot)
                {
                    if (this.worker != null)
                    {
                        throw new InvalidOperationException(Localization.Installer_ErrorOpInProgress);
                    }
                    else
                    {
                        // Legacy packages don't have uninstallcmd set, but ZARF packages do.
                        if (string.IsNullOrEmpty(pkg.Uninstallcmd))
                        {
                            // The install directory is expanded here and then combined with
                            // InstallRoot inside Delete.
                            this.Delete(pkg, completedHandler, progressHandler, Environment.ExpandEnvironmentVariables(pkg.InstallDirectory));
                        }
                        else
                        {
                            // The command path requires SourcePath even though it runs from the
                            // installed directory.
                            if (string.IsNullOrEmpty(SourcePath))
                            {
                                throw new ArgumentException(Localization.Installer_NoSourceLocation);
                            }

                            // The command runs against the installed directory, with no temp
                            // storage or install root.
                            this.InvokeExecutable(pkg, completedHandler, progressHandler, pkg.Uninstallcmd, Path.Combine(InstallRoot, Environment.ExpandEnvironmentVariables(pkg.InstallDirectory ?? string.Empty)), string.Empty, string.Empty);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                InstallerException ie = new InstallerException(e.Message, e);

                Logger.Instance.Log(new InstallerException(e.Message, e), InstallerContext, null, true);

                throw ie;
            }
        }

        /// <summary>
        /// Cancel Install/Uninstall
        /// </summary>
        public override void Cancel()
        {
            try
            {
                lock (this.instanceSyncRoot)
                {
                    if (this.worker != null)
                    {
                        this.worker.CancelAsync();
                    }
                }
            }
            catch (Exception e)
            {
                InstallerException ie = new InstallerException(e.Message, e);

                Logger.Instance.Log(new InstallerException(e.Message, e), InstallerContext, null, true);

                throw ie;
            }
        }

        /// <summary>
        /// Install Root
        /// </summary>
        /// <param name="src">Source Path</param>
        /// <param name="dest">Destination Path</param>
        /// <param name="progress">Progress changed event handler</param>
        /// <param name="complete">Complete event handler</param>
        public override void CopyInstallRoot(string src, string dest, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler complete)
        {
            try
            {
                if (string.IsNullOrEmpty(src))
                {
                    throw new ArgumentNullException("src");
                }
                if (string.IsNullOrEmpty(dest))
                {
                    throw new ArgumentNullException("dest");
                }
                lock (this.instanceSyncRoot)
                {
                    if (this.worker != null)
                    {
                        throw new InvalidOperationException(Localization.Installer_ErrorOpInProgress);
                    }
                }
                // Runs outside the lock, so another operation could start between the check and
                // this call.
                this.CopyRoot(src, dest, progress, complete);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(new InstallerException(e.Message, e), InstallerContext, null, true);

                // Rethrows the original exception unwrapped, unlike Install and Uninstall.
                throw;
            }
        }

        /// <summary>
        /// Move Install Root
        /// </summary>
        /// <param name="src">Source path</param>
        /// <param name="dest">Destination Path</param>
        /// <param name="progress">Progress changed event handler</param>
        /// <param name="complete">Complete event handler</param>
        public override void MoveInstallRoot(string src, string dest, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler complete)
        {
            Exception e = null;
            if (string.IsNullOrEmpty(src))
            {
                throw new ArgumentNullException("src");
            }
            if (string.IsNullOrEmpty(dest))
            {
                throw new ArgumentNullException("dest");
            }
            // Runs synchronously on the caller's thread, not a background worker, and ignores the
            // worker lock; both handlers must be non-null.
            progress(this, new ProgressChangedEventArgs(0, this));
            try
            {
                Directory.Move(src, dest);
            }
            catch (Exception er)
            {
                e = er;
            }
            // 100% and completion are reported even when the move failed; the completion args
            // carry the error.
            progress(this, new ProgressChangedEventArgs(100, this));
            complete(this, new RunWorkerCompletedEventArgs(this, e, false));

            if (e != null)
            {
                Logger.Instance.Log(new InstallerException(e.Message, e), InstallerContext, null, true);

                // The failure is reported to the completion handler and also thrown to the caller.
                throw e;
            }
        }

        /// <summary>
        /// Delete Install Root
        /// </summary>
        /// <param name="folder">Folder where installed </param>
        /// <param name="progress">Progress Changed handler</param>
        /// <param name="complete">Completed Handler</param>
        public override void DeleteInstallRoot(string folder, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler complete)
        {
            if (string.IsNullOrEmpty(folder))
            {
                throw new ArgumentNullException("folder");
            }
            // A null package tells the worker only a folder is removed; a rooted folder overrides
            // InstallRoot in Path.Combine.
            this.Delete(null, complete, progress, folder);
        }

        /// <summary>
        /// Extract release
        /// </summary>
        /// <param name="pkg">Package being Installed </param>
        /// <param name="completedHandler">Handler for Complete event</param>
        /// <param name="progressHandler">Handler for Progress Change event</param>
        /// <param name="sourcePath">Source path</param>
        /// <param name="tempStoragePath">Temporary location where things can be extracted</param>
        /// <param name="installRoot">Install root to which package is to be installed</param>
        private void Extract(IRelease pkg, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler, string sourcePath, string tempStoragePath, string installRoot)
        {
            InstallWorker installWorker = null;

            installWorker = new InstallWorker(EnvironmentInfo, pkg, sourcePath, tempStoragePath, installRoot, string.Empty, this.InstallerContext);
            installWorker.WorkerSupportsCancellation = true;
            installWorker.WorkerReportsProgress = true;
            installWorker.DoWork += installWorker.backgroundWorker_DoExtractWork;
            // Assigned before hooking events so the completion handler can find and dispose this
            // worker.
            this.worker = installWorker;
            // The internal handler is added first so the worker slot is freed before the caller's
            // handler runs, letting it start the next operation.
            this.worker.RunWorkerCompleted += this.worker_RunWorkerCompleted;
            this.worker.RunWorkerCompleted += completedHandler;
            this.worker.ProgressChanged += progressHandler;
            this.worker.RunWorkerAsync();
        }

        /// <summary>
        /// Complete event handler
        /// </summary>
        /// <param name="sender">sender of this event</param>
        /// <param name="args">event argument</param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            lock (this.instanceSyncRoot)
            {
                if (this.worker != null)
                {
                    this.worker.Dispose();
                    this.worker = null;
                }
            }
        }

        /// <summary>
        /// Delete installed release
        /// </summary>
        /// <param name="pkg">Package being Installed </param>
        /// <param name="completedHandler">Handler for Complete event</param>
        /// <param name="progressHandler">Handler for Progress Change event</param>
        /// <param name="installdir">Installed root to which package is to be installed</param>
        private void Delete(IRelease pkg, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler, string installdir)
        {
            InstallWorker installWorker = null;
            // Path.Combine returns installdir unchanged when it is rooted.
            string installRootDir = Path.Combine(InstallRoot, installdir);

            installWorker = new InstallWorker(EnvironmentInfo, pkg, installRootDir, this.InstallerContext);
            installWorker.WorkerSupportsCancellation = true;
            installWorker.WorkerReportsProgress = true;
            installWorker.DoWork += installWorker.backgroundWorker_DoDeleteWork;
            this.worker = installWorker;
            this.worker.RunWorkerCompleted += this.worker_RunWorkerCompleted;
            this.worker.RunWorkerCompleted += completedHandler;
            this.worker.ProgressChanged += progressHandler;
            installWorker.RunWorkerAsync();
        }

        /// <summary>
        ///  Invoke executable command
        /// </summary>
        /// <param name="pkg">Package being Installed </param>
        /// <param name="completedHandler">Handler for Complete event</param>
        /// <param name="progressHandler">Handler for Progress Change event</param>
        /// <param name="cmd">Command to be executed</param>
        /// <param name="sourcePath">Source path</param>
        /// <param name="tempStoragePath">Temporary location where things can be extracted</param>
        /// <param name="installRoot">Installed root to which package is to be installed</param>
        private void InvokeExecutable(IRelease pkg, RunWorkerCompletedEventHandler completedHandler, ProgressChangedEventHandler progressHandler, string cmd, string sourcePath, string tempStoragePath, string installRoot)
        {
            InstallWorker installWorker = null;

            installWorker = new InstallWorker(EnvironmentInfo, pkg, sourcePath, tempStoragePath, installRoot, cmd, this.InstallerContext);
            installWorker.WorkerSupportsCancellation = true;
            installWorker.WorkerReportsProgress = true;
            installWorker.DoWork += installWorker.backgroundWorker_RunExe;
            this.worker = installWorker;
            this.worker.RunWorkerCompleted += this.worker_RunWorkerCompleted;
            this.worker.RunWorkerCompleted += completedHandler;
            this.worker.ProgressChanged += progressHandler;
            installWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Copy Root 
        /// </summary>
        /// <param name="src">Source Path</param>
        /// <param name="dest">Destination Path</param>
        /// <param name="progress">Progress changed event handler</param>
        /// <param name="completed">Complete event handler</param>
        private void CopyRoot(string src, string dest, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler completed)
        {
            InstallWorker installWorker = null;

            installWorker = new InstallWorker(EnvironmentInfo, null, null, this.InstallerContext);
            installWorker.WorkerSupportsCancellation = true;
            installWorker.WorkerReportsProgress = true;
            installWorker.DoWork += installWorker.backgroundWorker_DoCopyRootWork;
            this.worker = installWorker;
            this.worker.RunWorkerCompleted += this.worker_RunWorkerCompleted;
            this.worker.RunWorkerCompleted += completed;
            this.worker.ProgressChanged += progress;
            // Source and destination reach the worker as the DoWork argument, in that order.
            installWorker.RunWorkerAsync(new string[] { src, dest });
        }
        #endregion
    }
}
