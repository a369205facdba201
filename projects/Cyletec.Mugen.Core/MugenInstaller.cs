namespace Cyletec.Mugen
{
    using Cyletec.NDI.Common.Models;
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Primary installation processor for Mugen Environments.
    /// </summary>
    /// <seealso cref="Cyletec.Mugen.MugenInstallerBase" />
    public class MugenInstaller : MugenInstallerBase
    {
        /// <summary>
        /// Gets the full length the release install will be for a file path.
        /// </summary>
        /// <param name="path">The path prefix (usually the length of the destination path).</param>
        /// <param name="release">Release being installed.</param>
        /// <returns>The length.</returns>
        public override int GetInstallationMaxPathLen(string path, IRelease release)
        {
            // The result is the install path length plus the deepest relative path in the release
            // plus one for the joining separator.
            int deepestPath = release.DeepestPathLength;
            int result = 0;

            // Global, rooted or macro-bearing install directories are fully expanded against the
            // given path; otherwise the plain directory is combined with it.
            if (release.IsGlobal || Path.IsPathRooted(release.InstallDirectory) || CommandExpander.MACROS.Any(macro => release.InstallDirectory.Contains(macro)))
            {
                result = CommandExpander
                            .ExpandWindowsEnvironmentVariables(CommandExpander.ExpandMugenTokens(path, release, release.InstallDirectory))
                            .Length;
            }
            else
            {
                string expandedInstallDir = CommandExpander.ExpandWindowsEnvironmentVariables(release.InstallDirectory);
                // For example path "C:\env" (6) and "tools" (5) combine to "C:\env\tools" of
                // length 12.
                result = Path.Combine(path, expandedInstallDir).Length;
            }

            return result + deepestPath + 1;
        }

        /// <summary>
        /// Initialize all data for the environment.
        /// </summary>
        /// <param name="configuration">The configuration for the import of an environment.</param>
        /// <param name="progress">The progress reporter (0-100)%.</param>
        /// <exception cref="NotSupportedException">
        /// Environment importing not supported by this installer mode.
        /// </exception>
        public override void LoadEnvironmentMetadata(FileEnvironmentImportConfiguration configuration, Cyletec.NDI.Utilities.IProgress<int, string> progress)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Expors the existing environment to a file for backup or to move to another .
        /// flat directory for processing.
        /// </summary>
        /// <param name="configuration">The configuration for the export of an environment.</param>
        /// <param name="progress">The progress reporter (0-100)%.</param>
        /// <exception cref="NotSupportedException">Environment exporting not supported by this installer mode</exception>
        public override void ExportEnvironment(FileEnvironmentExportConfiguration configuration, Cyletec.NDI.Utilities.IProgress<int, string> progress)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Import everything from the environment location.
        /// </summary>
        /// <param name="configuration">The configuration for the import of environment.</param>
        /// <param name="progress">The progress reporter.</param>
        /// <exception cref="NotSupportedException">
        /// Environment importing not supported by this installer mode
        /// </exception>
        public override void ImportEnvironment(FileEnvironmentImportConfiguration configuration, Cyletec.NDI.Utilities.IProgress<int, string> progress)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Check install area for any user modified files.
        /// </summary>
        /// <param name="pkg">The release to search modified files for.</param>
        public override Task<System.Collections.Generic.List<string>> SearchUserModifiedFilesAsync(IRelease pkg)
        {
            // There are no modifications files in this installer mode so we return immediately empty list
            return Task.Run(() => { return new System.Collections.Generic.List<string>(); });
        }

        /// <summary>
        /// Before deploying a release get the pre installation instructions (installation instructions based on current system
        /// state before install).
        /// </summary>
        /// <param name="pkg">Package release to get pre-installation instructions for.</param>
        /// <returns>If available list of instructions from the release to inform the user on before install</returns>
        public override Task<System.Collections.Generic.List<string>> GetPreInstallReleaseInstructionsAsync(IRelease pkg)
        {
            return Task.FromResult(new System.Collections.Generic.List<string>());
        }

        /// <summary>
        /// After deploying a release get the post installation instructions (installation instructions based on current system
        /// state after install).
        /// </summary>
        /// <param name="pkg">Package release to get post-installation instructions for.</param>
        /// <returns>If available list of instructions from the release to inform the user on after install</returns>
        public override Task<System.Collections.Generic.List<string>> GetPostInstallReleaseInstructionsAsync(IRelease pkg)
        {
            return Task.FromResult(new System.Collections.Generic.List<string>());
        }

        /// <summary>
        /// Perform the post-install step of a package.
        /// </summary>
        /// <param name="pkg">The description of the package that contains version information.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public override Task PostInstallAsync(IRelease pkg, CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Perform the pre-install step of a package.
        /// </summary>
        /// <remarks>
        /// This method also serves as a validation as an exception occurs if a package cannot be installed.
        /// </remarks>
        /// <param name="pkg">The description of the package.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        public override Task PreInstallAsync(IRelease pkg, CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Performs the pre-uninstall guards on the environment having any local non-deployed modified files
        /// that will cause conflict with announced specification by release to identify files to be removed
        /// or possible placed over due to package overwrites.
        /// </summary>
        /// <param name="pkg">Release package to uninstall.</param>
        /// <param name="cancellationTokenr">The cancellation token.</param>
        public override Task PreUninstallAsync(IRelease pkg, CancellationToken cancellationTokenr)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Perform the installation of a package SourceLocation.
        /// </summary>
        /// <remarks>
        /// By the time this method is called then the PreInstall() method has been called and finished.
        /// </remarks>
        /// <param name="pkg">The description of the package.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <exception cref="System.ArgumentNullException">pkg</exception>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="InstallerException"></exception>
        public override async Task InstallAsync(IRelease pkg, CancellationToken cancellationToken)
        {
            // The temp folder is chosen before validation, so a null pkg fails here with
            // NullReferenceException rather than at the explicit check below.
            var tempDir = GetTaskTempFolder(pkg);

            try
            {
                ValidateProperties(false);

                if (pkg == null)
                {
                    throw new ArgumentNullException("pkg");
                }

                FileSystemUtils.SafeDirectoryCreate(tempDir);

                // A release needs either a command to run or a directory to extract into.
                if (string.IsNullOrEmpty(pkg.Installcmd) && string.IsNullOrEmpty(pkg.InstallDirectory))
                {
                    throw new ArgumentException();
                }

                // Without an install command the package is unpacked; otherwise its installer runs
                // instead.
                if (string.IsNullOrEmpty(pkg.Installcmd))
                {
                    await ExtractAsync(pkg, this.SourcePath, tempDir, this.InstallRoot, cancellationToken, pkg);
                }
                else
                {
                    await InvokeExecutableAsync(pkg, pkg.Installcmd, this.SourcePath, tempDir, this.InstallRoot, cancellationToken, pkg);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation passes through unwrapped and leaves the temp folder in place.
                throw;
            }
            catch (Exception ex)
            {
                // Delete the temporary folder
                FileSystemUtils.SafeDirectoryDelete(tempDir);
                var installEx = new InstallerException(ex.Message, ex);
                // A second exception instance is built for logging; the one thrown is separate but
                // carries the same message and inner exception.
                Logger.Instance.Log(new InstallerException(ex.Message, ex), true);
                throw installEx;
            }
        }

        /// <summary>
        /// Perform the uninstall of a package REmoveFile.
        /// </summary>
        /// <param name="pkg">The description of the package.</param>
        /// <param name="mode">The mode used to perform the uninstallation.</param>
        /// <param name="cancellationToken">The cancellation cancellationToken.</param>
        /// <exception cref="System.ArgumentNullException">pkg</exception>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="InstallerException"></exception>
        public override async Task UninstallAsync(IRelease pkg, UninstallationMode mode, CancellationToken cancellationToken)
        {
            try
            {
                if (pkg == null)
                {
                    throw new ArgumentNullException("pkg");
                }

                if (string.IsNullOrEmpty(pkg.Uninstallcmd) && string.IsNullOrEmpty(pkg.InstallDirectory))
                {
                    throw new ArgumentException();
                }

                if (string.IsNullOrEmpty(pkg.Uninstallcmd))
                {
                    // Without an uninstall command the install directory, environment variables
                    // expanded, is deleted under the install root.
                    await DeleteAsync(pkg, Environment.ExpandEnvironmentVariables(pkg.InstallDirectory), cancellationToken, pkg);
                }
                else
                {
                    if (string.IsNullOrEmpty(this.SourcePath))
                    {
                        throw new ArgumentException(Localization.Installer_NoSourceLocation);
                    }

                    // The uninstaller runs from the package's install directory under the root,
                    // with no temp or install-root paths.
                    await InvokeExecutableAsync(pkg, pkg.Uninstallcmd, Path.Combine(this.InstallRoot, Environment.ExpandEnvironmentVariables(pkg.InstallDirectory ?? string.Empty)), string.Empty, string.Empty, cancellationToken, pkg);
                }
            }
            catch (Exception ex)
            {
                // Unlike install, cancellation here is also wrapped in an InstallerException.
                var installEx = new InstallerException(ex.Message, ex);
                Logger.Instance.Log(new InstallerException(ex.Message, ex), true);
                throw installEx;
            }
        }

        /// <summary>
        /// This will cleanup the dangling references to temporary files that causes environment delete failures
        /// specifically when:
        ///     - The Extracted Zarf data has lingering file mappings that should be deleted.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="progress">The progress.</param>
        /// <exception cref="System.ArgumentNullException">folder</exception>
        public override async Task DeleteInstallRootAsync(string folder, CancellationToken cancellationToken, Cyletec.NDI.Utilities.IProgress<int, string> progress)
        {
            if (string.IsNullOrEmpty(folder))
            {
                throw new ArgumentNullException("folder");
            }

            // A null package and progress are passed, so deletion runs without release context or
            // progress reporting.
            await DeleteAsync(null, folder, cancellationToken, null);
        }

        /// <summary>
        /// Runs the file deploy module.
        /// </summary>
        /// <param name="pkg">The release.</param>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="tempStoragePath">The temporary storage path.</param>
        /// <param name="installRoot">The install root.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="progress">The progress.</param>
        /// <returns></returns>
        private Task ExtractAsync(IRelease pkg, string sourcePath, string tempStoragePath, string installRoot, CancellationToken cancellationToken, IProgress<int> progress)
        {
            InstallWorker worker = null;
            worker = new InstallWorker(base.EnvironmentFullPath, pkg, sourcePath, tempStoragePath, installRoot, string.Empty, cancellationToken, progress);
            // The worker is built on the calling thread; only the extraction runs on the pool, and
            // a token already cancelled prevents it from starting.
            return Task.Run(() => { worker.DoExtractWork(); }, cancellationToken);
        }

        /// <summary>
        /// Deletes the specified pkg.
        /// </summary>
        /// <param name="pkg">The description of the package to uninstall.</param>
        /// <param name="installdir">The directory the package is located.</param>
        /// <param name="cancellationToken">The cancellation Token.</param>
        /// <param name="progress">The progress.</param>
        /// <returns></returns>
        private Task DeleteAsync(IRelease pkg, string installdir, CancellationToken cancellationToken, IProgress<int> progress)
        {
            InstallWorker worker = null;

            // ensure we always have a fully rooted path from environment home 
            string fullyResolvedDirToDelete = Path.Combine(this.InstallRoot, installdir);

            worker = new InstallWorker(base.EnvironmentFullPath, pkg, fullyResolvedDirToDelete, cancellationToken, progress);
            return Task.Run(() => { worker.DoDeleteWork(); }, cancellationToken);
        }

        /// <summary>
        /// Runs the executable command of a package.
        /// </summary>
        /// <param name="pkg">The Description of the package to uninstall.</param>
        /// <param name="cmd">The command containing the executable and arguments as a string.</param>
        /// <param name="sourcePath">The source path of the extracted package zarf.</param>
        /// <param name="tempStoragePath">The temporary storage path.</param>
        /// <param name="installRoot">The install root of the Mugen Environment.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="progress">The progress.</param>
        /// <returns></returns>
        private Task InvokeExecutableAsync(IRelease pkg, string cmd, string sourcePath, string tempStoragePath, string installRoot, CancellationToken cancellationToken, IProgress<int> progress)
        {
            InstallWorker runExe = null;
            runExe = new InstallWorker(base.EnvironmentFullPath, pkg, sourcePath, tempStoragePath, installRoot, cmd, cancellationToken, progress);
            return Task.Run(() => { runExe.RunExe(); }, cancellationToken);
        }
    }
}
