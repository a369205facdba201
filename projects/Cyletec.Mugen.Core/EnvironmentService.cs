using Messages = Cyletec.Mugen.Localization;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Infrastructure;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Tracks the environments known to the recorder. Deletes, moves, imports and validates them,
    /// keeping the recorder, the per-environment tracking folders and the default-environment
    /// assignments in step.
    /// </summary>
    public class EnvironmentService : IEnvironmentService
    {
        private readonly IInstallerFactory _installerFactory;
        private readonly IUnityContainer _services;
        private readonly IRecorderService _recorderService;
        private readonly IMessageDispatcher _messageDispatcher;

        private IRecorder _recorder;
        private string _cachePath;

        public EnvironmentService(ICacheManager cacheManager,
                                 IRecorder recorder,
                                 IInstallerFactory installerFactory,
                                 IUnityContainer services,
                                 IRecorderService recorderService,
                                 IMessageDispatcher messageDispatcher)
        {
            _cachePath = cacheManager.CacheLocation;
            _recorder = recorder;
            _installerFactory = installerFactory;
            _services = services;
            _recorderService = recorderService;
            _messageDispatcher = messageDispatcher;
        }

        public async Task DeleteEnvironmentAsync(IEnvironmentInfo environment,
                                                 CancellationToken cancellationToken,
                                                 IProgress<int, string> progress = null)
        {
            Argument.ValidateNotNull(() => environment);

            // If no longer a direct instance, pull the reference the Environments no longer returns
            // the actual instance to which we are bound here.
            if (!_recorder.Environments.Contains(environment))
            {
                // A caller may hold a different instance with the same Id. Switching to the
                // recorder's own instance means the uninstall and removal below act on what the
                // recorder stores.
                if (_recorder.Environments.ContainsKey(environment.Id))
                {
                    environment = _recorder.Environments[environment.Id];
                }
                else
                {
                    throw new MugenException("Environment not found in Recorder.");
                }
            }

            string installRoot = environment.GetInstallationPath();

            var releaseList = new List<IRelease>();

            // Errors while enumerating releases are swallowed. Whatever was collected before the
            // failure is still uninstalled, and the rest is left to the folder deletion further
            // down.
            try
            {
                // Conditional uninstall based on Uninstallcmd or if the payload was packaged (has PackagingFormat). 
                foreach (var release in environment.InstalledReleases.ToList())
                {
                    // Global releases are shared beyond this environment, so removing the
                    // environment must never uninstall them.
                    if (release.IsGlobal)
                        continue;

                    // Try to minimize the number of individual releases to be uninstalled.
                    // Either they are packaged as installers or need to be uninstalled by command.
                    // Otherwise they are either readme files or SDKs which can be deleted as part of environment uninstall.
                    if ((release.PackagingFormat == PackagingFormat.Unknown) && (string.IsNullOrEmpty(release.Uninstallcmd)))
                        continue;

                    releaseList.Add(release);
                }
            }
            catch { }

            // With no releases to uninstall, the increment stays at 100 and the loop never runs,
            // so progress goes straight to cleanup at 0.
            float percentageIncrements = 100;

            if (releaseList.Count > 0)
            {
                // Each release gets an equal share of the bar. For example, 3 releases gives about
                // 33.3 each, so the reports read 0, 33 and 66 before cleanup.
                percentageIncrements = 100 / (float)releaseList.Count;
            }

            float currentPercentage = 0;

            if (environment.IsValid)
            {
                // Hierarchical uninstall is critical here, as iterating the key set will touch
                // additional content not present in the core environment file.
                var orderedReleases = releaseList
                    .OrderBy(r => r.IsSDK)
                    .ThenByDescending(r => r.DependencyDepth);

                foreach (var singlePkg in orderedReleases)
                {
                    progress?.Report((int)currentPercentage, string.Format(Localization.Cmd2_Simple_Uninstalling, singlePkg.Name));

                    // A fresh installer is made per release because the factory picks one
                    // compatible with that release's packaging.
                    var installer = GetInstaller(environment, singlePkg);

                    // Forcing the Uninstall action keeps the installer from skipping a release
                    // whose pending action says otherwise.
                    singlePkg.ForceAction(InstallerAction.Uninstall);

                    try
                    {
                        await installer.UninstallAsync(singlePkg, UninstallationMode.EntireEnvironment, cancellationToken);
                        // A cancellation after a successful uninstall also lands in the catch.
                        // That release is then dropped from the recorder and the loop goes on with
                        // the next one instead of stopping.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    catch (Exception)
                    {
                        Logger.Instance.Log("DeleteInstallRoot: Could not uninstall " + singlePkg.Name + "; forcibly deleting!", ErrorLevel.Debug);
                        // A failed uninstall only drops the release from the recorder. Its files
                        // are removed when the install root is deleted below.
                        _recorder.RemovePackage(singlePkg.Id, environment.Id);
                    }

                    currentPercentage += percentageIncrements;

                    // Float rounding over many increments can push the total just past 100, so it
                    // is clamped.
                    if (currentPercentage > 100)
                        currentPercentage = 100;
                }

                // This runs after all uninstalls, so post-install messages are shown once, at the
                // end, rather than between releases.
                await InstallerEngine.DisplayPostInstallMessagesAsync(orderedReleases,
                                                                      r => GetInstaller(environment, r),
                                                                      _messageDispatcher);
            }

            // Cleanup final accounting items not removed by per-item management.
            progress?.Report((int)currentPercentage, Localization.Cmd2_CleaningUp);

            // Tracking is removed before the install root. If the later deletion fails, the
            // recorder entry is still present, but its tracking folder is already gone.
            FileSystemUtils.SafeDirectoryDelete(Utils.NDIInstallationTrackingEnvironmentFolder(environment.Id));

            // Use a generic installer to clean up any per-environment state.
            IInstaller cleanupInstaller = _installerFactory.CreateCompatibleInstance(null);
            cleanupInstaller.InstallRoot = installRoot;
            cleanupInstaller.SourcePath = _cachePath;

            await cleanupInstaller.DeleteInstallRootAsync(installRoot, cancellationToken, progress);

            // Cancellation is checked after the installer's own cleanup and before the final
            // folder delete and the recorder removal. A cancelled delete therefore leaves the
            // recorder entry in place.
            cancellationToken.ThrowIfCancellationRequested();

            FileSystemUtils.SafeDirectoryDelete(installRoot);

            // Remove Environment entry from Recorder.
            Guid environmentId = environment.Id;
            // The recorder entry goes last, so an exception anywhere above leaves the environment
            // listed and the delete can be tried again.
            _recorder.RemoveEnvironment(environmentId);
        }

        /// <summary>
        /// Builds an installer bound to this environment's install path and the shared cache for
        /// the given release.
        /// </summary>
        private IInstaller GetInstaller(IEnvironmentInfo environment, IRelease singlePkg)
        {
            var installer = _installerFactory.CreateCompatibleInstance(singlePkg);
            installer.InstallRoot = environment.GetInstallationPath();
            installer.SourcePath = _cachePath;
            installer.EnvironmentFullPath = environment.GetInstallationPath();
            installer.EnvironmentInfo = environment;
            return installer;
        }

        /// <summary>
        /// Returns subfolders of the search path that hold a valid environment index. When an
        /// environment is given, only folders whose index validates against that environment count,
        /// with 0 meaning a match. An empty folder list returns an empty result.
        /// </summary>
        public async Task<IEnumerable<string>> FindEnvironmentAsync(IEnvironmentInfo environment, string searchPath, CancellationToken cancellationToken)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // Is there a valid path to search against?
                    if (searchPath == null || searchPath == string.Empty)
                    {
                        throw new MugenException("Search path is invalid");
                    }

                    // Can we check whether the search directory exists?
                    if (!FileSystemUtils.DirectoryExists(searchPath))
                    {
                        throw new MugenException(string.Format("Search directory {0} does not exist.", searchPath));
                    }

                    IEnumerable<string> directories = FileSystemUtils.FindDirectories(searchPath, cancellationToken);
                    if (!directories.Any())
                    {
                        // Nothing found.
                        return Enumerable.Empty<string>();
                    }

                    List<string> matches = new List<string>();
                    foreach (string directory in directories)
                    {
                        bool isMatch;

                        if (environment != null)
                        {
                            isMatch = _recorder.ValidateEnvironmentIndex(environment, directory) == 0;
                        }
                        else
                        {
                            isMatch = _recorder.ValidateEnvironmentIndex(directory);

                        }
                        if (isMatch)
                        {
                            matches.Add(directory);
                        }
                    }

                    return matches;
                }
                catch (Exception e)
                {
                    // Rethrowing with "throw e" resets the stack trace to this line.
                    throw e;
                }
            });
        }

        /// <summary>
        /// Deletes tracking folders that belong to no recorded environment and returns how many
        /// were removed. Folders that fail to delete are skipped and not counted.
        /// </summary>
        public int DeleteOrphanedTrackingFolders()
        {
            var environments = new List<string>();
            foreach (var environment in _recorder.Environments)
            {
                string trackingPath = Utils.NDIInstallationTrackingEnvironmentFolder(environment.Id);
                // Recorded paths are normalized the same way as the listed directories. Without
                // this, the plain string comparison in Except would treat every folder as
                // orphaned.
                trackingPath = Utils.StripLongPaths(trackingPath, false);
                environments.Add(trackingPath);
            }

            // Obtain the contents of installation tracking directory.
            var filist = FileSystemUtils.GetDirectories(Utils.NDIInstallationTrackingFolder).ToList();

            // Determine which directories in that list are present in the environments list.
            var directoryList = filist.Except(environments).ToList();

            // By definition any remaining directories are orphaned.
            int count = 0;
            foreach (var directory in directoryList)
            {
                try
                {
                    FileSystemUtils.SafeDirectoryDelete(directory);
                    ++count;
                }
                catch { }
            }

            return count;
        }

        /// <summary>
        /// Forgets an environment whose folder is no longer usable. Only tracking and the recorder
        /// entry are removed, and no files under the install root are touched.
        /// </summary>
        public void DeleteOrphanedEnvironment(IEnvironmentInfo environment)
        {
            Argument.ValidateNotNull(() => environment);

            // Unlike DeleteEnvironmentAsync, this needs the exact instance, and an equal Id alone
            // is not enough.
            if (!_recorder.Environments.Contains(environment))
            {
                throw new MugenException("Environment not found in Recorder.");
            }

            // Delete the environment tracking if any
            FileSystemUtils.SafeDirectoryDelete(Utils.NDIInstallationTrackingEnvironmentFolder(environment.Id));

            // Remove Environment entry from Recorder.
            Guid environmentId = environment.Id;
            _recorder.RemoveEnvironment(environmentId);
        }

        /// <summary>
        /// Moves an environment folder to destinationPath, with the last path component becoming
        /// the new name. The finally block rolls back the name, root and folder location depending
        /// on how far the move got.
        /// </summary>
        public async Task MoveEnvironmentAsync(IEnvironmentInfo environment, string destinationPath,
                                               CancellationToken cancellationToken,
                                               IProgress<int> progress = null)
        {
            if (environment == null)
                throw new MugenException(new ArgumentNullException(nameof(environment)));

            if (string.IsNullOrEmpty(destinationPath))
                throw new MugenException(new ArgumentNullException(nameof(destinationPath)));

            await Task.Run(() =>
            {
                // The backup holds only the old Name and Root, which are needed to rebuild the
                // original path for the rollback.
                var environmentBackup = this.CreateEnvironment();
                environmentBackup.Name = environment.Name;
                environmentBackup.Root = environment.Root;

                var currentEnvPath = environmentBackup.GetInstallationPath();

                string destEnvName = Path.GetFileName(destinationPath);
                var sb = new StringBuilder(destinationPath);
                // Takes everything before the last component as the root. For example, with
                // "D:\Envs\Foo" the name is "Foo" and the root is "D:\Envs".
                string destEnvRoot = sb.ToString(0, destinationPath.Length - destEnvName.Length).TrimTrailingDirectorySeparator();

                var installTracking = Utils.NDIInstallationTrackingEnvironmentFolder(environment.Id);

                bool isRenamed = true;
                bool isMoved = true;
                bool isIndexUpdated = true;
                bool isDefaultEnv = true;

                try
                {
                    if (!FileSystemUtils.DirectoryExists(currentEnvPath))
                    {
                        throw new MugenException($"Source environment '{currentEnvPath}' does not exist.");
                    }

                    // Validation does not use export mode, so an existing destination folder is
                    // rejected before anything is moved.
                    var result = ValidateNewEnvironmentNamingAsync(destEnvRoot, destEnvName, false).Result;

                    if (result.ErrorType != InstallationNamingErrorType.None)
                    {
                        throw new MugenException(result.LocalizedErrorMessage);
                    }

                    // Don't attempt to do anything if environment is not found.
                    if (!FileSystemUtils.DirectoryExists(installTracking))
                        throw new MugenException("Environment does not contain tracking information.");

                    // Don't attempt to do anything if there is not room for the environment at destination.
                    if (!FileSystemUtils.IsDirectoryOnSameVolume(currentEnvPath, destinationPath))
                    {
                        // A move within one volume is only a rename, so free space is checked only
                        // when crossing volumes.
                        UInt64 size = FileSystemUtils.GetDirectorySize(currentEnvPath);
                        if ((ulong)FileSystemUtils.GetVolumeSpace(destinationPath) < size)
                        {
                            throw new MugenException($"Insufficient disk space on {Path.GetPathRoot(destinationPath)}");
                        }
                    }

                    if (cancellationToken.IsCancellationRequested)
                    {
                        isRenamed = false;
                    }
                    else
                    {
                        isRenamed = true;

                        // Move the environment folder to new location
                        if (cancellationToken.IsCancellationRequested)
                        {
                            isMoved = false;
                        }
                        else if (isRenamed)
                        {
                            if (!currentEnvPath.Equals(destinationPath))
                            {
                                if (!FileSystemUtils.DirectoryExists(destinationPath))
                                {
                                    // Only the parent is created. The move itself must create the
                                    // final folder.
                                    FileSystemUtils.SafeDirectoryCreate(Path.GetDirectoryName(destinationPath));
                                }

                                isMoved = FileSystemUtils.SafeDirectoryMove(currentEnvPath, destinationPath, cancellationToken, progress);
                            }

                            // Finally update the index.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                isIndexUpdated = false;
                            }
                            else if (isMoved)
                            {
                                // Name and Root are updated only after the files have moved, so
                                // GetInstallationPath stays correct for the move.
                                environment.Name = destEnvName;
                                environment.Root = destEnvRoot;

                                isIndexUpdated = _recorder.RecordEnvironment(environment);

                                // Update default env paths if this environment was the default
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    isDefaultEnv = false;
                                }
                                else if (isIndexUpdated)
                                {
                                    // Check if this is default env, then update default info to reflect new installation path
                                    foreach (var platform in _recorderService.Platforms)
                                    {
                                        IEnvironmentInfo defaultEnv;
                                        if (_recorderService.TryGetDefaultEnvironment(platform, out defaultEnv))
                                        {
                                            if (defaultEnv.Id == environment.Id)
                                            {
                                                // The default is set again so it picks up the new
                                                // installation path from the updated environment.
                                                _recorderService.SetDefaultEnvironment(platform, environment); // This will fetch installation path to associate
                                                isDefaultEnv = true;
                                            }
                                        }
                                    }

                                    // The new root is remembered as the most recently used install
                                    // root.
                                    MRU.AddImmediate("InstallRoot", destEnvRoot);
                                }
                            }
                        }
                    }

                    return;
                }
                catch (Exception e)
                {
                    // Push the exception up again to the Client.
                    throw e;
                }
                finally
                {
                    // Report done in all cases
                    progress?.Report(100);

                    // The flags start true, and each step sets its own flag to false on
                    // cancellation or failure. An exception thrown before any step leaves them all
                    // true, so no rollback happens.
                    if (!(isRenamed && isMoved && isIndexUpdated && isDefaultEnv))
                    {
                        // isDefaultEnv only turns false when the move is cancelled after indexing.
                        // In that case the old name and root are written back to the recorder.
                        if (!isDefaultEnv)
                        {
                            environment.Name = environmentBackup.Name;
                            environment.Root = environmentBackup.Root;
                            _recorder.RecordEnvironment(environment);
                            isRenamed = isMoved = isIndexUpdated = false;
                        }

                        // Restore renamed status
                        if (!isIndexUpdated)
                        {
                            environment.Name = environmentBackup.Name;
                            environment.Root = environmentBackup.Root;

                            // Move folder back to original name
                            FileSystemUtils.SafeDirectoryMove(destinationPath, currentEnvPath, cancellationToken, null);
                            isRenamed = isMoved = false;
                        }

                        if (!isMoved)
                        {
                            isRenamed = false;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Points an already tracked environment at a new folder without moving any files. It
        /// returns false if the environment has no tracking folder.
        /// </summary>
        public bool AssociateEnvironment(IEnvironmentInfo environment, string environmentPath)
        {
            if (!FileSystemUtils.DirectoryExists(Utils.NDIInstallationTrackingEnvironmentFolder(environment.Id)))
                return false;

            environment.Name = Path.GetFileName(environmentPath);
            environment.Root = Path.GetDirectoryName(environmentPath);

            return _recorder.RecordEnvironment(environment);
        }

        public bool SaveEnvironmentIndex(IEnvironmentInfo environment)
        {
            return _recorder.SaveEnvironmentIndex(environment);
        }

        public IEnvironmentInfo SynchronizeIndexedEnvironment(IEnvironmentInfo environment)
        {
            IEnvironmentInfo result = environment;

            // A nonzero result means the on-disk index no longer matches. The environment is then
            // dropped and imported again from its folder, and the import gives it a new Id.
            if (_recorder.ValidateEnvironmentIndex(environment) != 0)
            {
                if (_recorder.RemoveEnvironment(environment.Id))
                {
                    // ImportEnvironment can return null, which then replaces the environment
                    // passed in.
                    result = ImportEnvironment(environment.GetInstallationPath());
                    _recorder.SaveEnvironments();
                }
            }

            return result;
        }

        public EnvironmentImportState CanImportEnvironment(IMugenContext context, string environmentPath)
        {
            EnvironmentImportState state = new EnvironmentImportState();

            // A missing index is treated as an invalid index. Only the first environment in the
            // index is looked at.
            var importedEnvironment = _recorder.LoadEnvironmentIndex(environmentPath)?.Environments.FirstOrDefault();
            if (importedEnvironment == null)
            {
                state.State = EnvironmentImportState.Result.InvalidIndex;
                return state;
            }

            state.ReleaseCount = importedEnvironment.InstalledPackageIds.Count();

            foreach (var indexReleaseId in importedEnvironment.InstalledPackageIds)
            {
                // A release counts as missing only if it is neither installed nor offered by the
                // context. State stays at its default when nothing is missing.
                if (!_recorder.IsInstalled(indexReleaseId, importedEnvironment))
                {
                    if (context.Releases.FirstOrDefault(r => r.Id == indexReleaseId) == null)
                    {
                        state.State = EnvironmentImportState.Result.ContextMiss;
                        state.ReleaseMissCount += 1;
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// Adds an environment from an existing folder under a new Id. It returns null if the same
        /// environment is already recorded at the same path.
        /// </summary>
        public IEnvironmentInfo ImportEnvironment(string environmentPath)
        {
            if (string.IsNullOrEmpty(environmentPath))
            {
                throw new MugenException("Environment path " + environmentPath + " is invalid");
            }

            string environmentRoot = Path.GetDirectoryName(environmentPath);
            string environmentName = Path.GetFileName(environmentPath);

            // Import uses export mode, so the target folder may already exist, and it usually
            // must, since it is being imported.
            var result = ValidateNewEnvironmentNaming(environmentRoot, environmentName, true);

            if (result.ErrorType != InstallationNamingErrorType.None)
            {
                throw new MugenException(result.LocalizedErrorMessage);
            }

            var index = _recorder.LoadEnvironmentIndex(environmentPath);
            if (index == null)
            {
                throw new MugenException("Environment path " + environmentPath + " is invalid");
            }

            var environmentInfo = index.Environments.FirstOrDefault();
            if (environmentInfo == null)
            {
                throw new MugenException("Environment index is missing or corrupted.");
            }

            var match = _recorder.Environments
                                 .Where(e => e.Id == environmentInfo.Id)
                                 .FirstOrDefault();

            if (match != null)
            {
                // Silently skip already imported environment.
                if (string.Equals(environmentInfo.GetInstallationPath(), environmentPath))
                {
                    return null;
                }

                // Fall through and reindex as a clone based on its path name.
            }

            // Update root and name cache.
            environmentInfo.Root = environmentRoot;
            environmentInfo.Name = environmentName;

            // Generate a host-local ID to prevent collisions on shared Cache locations.
            // This avoids issues on exporting the same environment on a single machine such as
            // in cases like having two Switch firmware versions.
            environmentInfo.Id = Guid.NewGuid();

            // Save the adjusted index into the Recorder.
            _recorder.AddEnvironmentIndex(environmentInfo);

            // The index is added first and the environment is recorded after, both under the new
            // Id.
            _recorder.RecordEnvironment(environmentInfo);

            // Create per-environment installation tracking space.
            string tracking = Utils.NDIInstallationTrackingEnvironmentFolder(environmentInfo.Id);
            if (!FileSystemUtils.DirectoryExists(tracking))
            {
                FileSystemUtils.SafeDirectoryCreate(tracking);
            }

            // Eventually we will allow for switching between multiple OS versions.
            // For now we implement no such concept and will simply apply the first
            // loaded as the default.
            if (!environmentInfo.IsDocumentation())
            {
                // Only platforms with no default yet take this environment, so earlier defaults
                // are never overridden. Failures while setting a default are ignored.
                foreach (var platform in environmentInfo.Sdks.SelectMany(sdk => sdk.Platforms).Distinct())
                {
                    if (!_recorderService.HasDefaultEnvironment(platform))
                    {
                        try
                        {
                            _recorderService.SetDefaultEnvironment(platform, environmentInfo);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // Return the consumable object representing our imported environment.
            return environmentInfo;
        }

        public bool IsIndexed(string environmentPath)
        {
            // Return the ground truth from the index in the passed directory,
            // not whether it is present in the Recorder.
            if (environmentPath == null || !Directory.Exists(environmentPath))
                return false;

            // Load environment information.
            var recorder = _recorder.LoadEnvironmentIndex(environmentPath);
            if (recorder == null)
                return false;

            // Is the environment present in the index?
            var environment = recorder.Environments.FirstOrDefault();
            if (environment == null)
                return false;

            return true;
        }

        /// <summary>
        /// The comparison is case-insensitive, and environmentPath must not be null.
        /// </summary>
        public bool IsRecorded(string environmentPath)
        {
            // Does the environment have an entry in the Recorder?
            return _recorder.Environments
                .Select(e => e.GetInstallationPath().ToLowerInvariant())
                .Distinct()
                .Contains(environmentPath.ToLowerInvariant());
        }

        /// <summary>
        /// A name is valid only when validation gives no message. The ErrorType is not checked.
        /// </summary>
        public bool IsNewEnvironmentNameValid(string root, string name)
        {
            string validationError = ValidateNewEnvironmentNaming(root, name).LocalizedErrorMessage;

            if (string.IsNullOrEmpty(validationError))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public Task<NamingValidationResult> ValidateNewEnvironmentNamingAsync(string root, string name, bool exportMode = false)
        {
            return Task.Run(() => ValidateNewEnvironmentNaming(root, name, exportMode));
        }

        public Task<NamingValidationResult> ValidateNewEnvironmentLocationAsync(string root, bool exportMode = false)
        {
            return Task.Run(() => ValidateNewEnvironmentLocation(root, exportMode));
        }

        /// <summary>
        /// This implements some rudimentary file system checks to detect whether the path
        /// is missing, too short or too long, on a network drive, or has illegal drive designators.
        /// </summary>
        /// <param name="root">Entire path which may include trailing path or directory name.</param>
        /// <param name="exportMode">Whether to perform export mode checks, which slightly relax requirements.</param>
        /// <returns>String containing NamingValidationResult describing any possible failure details.</returns>
        public NamingValidationResult ValidateNewEnvironmentLocation(string root, bool exportMode = false)
        {
            // The string conversion gives an empty message with ErrorType None. Each failing check
            // sets both fields and returns at once.
            NamingValidationResult errorString = string.Empty;

            if (Utils.IsStringMissing(root))
            {
                if (exportMode)
                {
                    errorString.LocalizedErrorMessage = Messages.InstallerViewModel_NewDirectoryNotProvided;
                }
                else
                {
                    errorString.LocalizedErrorMessage = Messages.InstallerViewModel_NewInstallRootNotProvided;
                }
                errorString.ErrorType = InstallationNamingErrorType.Root;
                return errorString;
            }

            if (root.Contains(" ") && !exportMode)
            {
                errorString.LocalizedErrorMessage = Messages.InstallerViewModel_NewInstallRootContainSpaces;
                errorString.ErrorType = InstallationNamingErrorType.Root;
                return errorString;
            }

            // The path must be 3 to 238 characters long, where 3 fits the shortest rooted path
            // such as "C:\". The naming check later allows the full target up to 240.
            if (root.Length < 3 || root.Length > 238)
            {
                errorString.LocalizedErrorMessage = Messages.InstallerModel_PathTooLongOrTooShort;
                errorString.ErrorType = InstallationNamingErrorType.Root;
                return errorString;
            }

            // Ensure the root path is valid per all FS rules.
            try
            {
                // The DriveInfo constructor throws ArgumentException for roots it cannot parse,
                // and that case is reported as an invalid name.
                DriveInfo info = new DriveInfo(root);

                // Sanity check validation for whether the
                // drive is a network drive, having no root,
                // or is not rooted at all.
                var type = info.DriveType;
                if (type == DriveType.Network)
                {
                    errorString.LocalizedErrorMessage = Messages.InstallerViewModel_InstallRootCannotBeNetworkDrive;
                    errorString.ErrorType = InstallationNamingErrorType.Root;
                    return errorString;
                }
                else if (type == DriveType.NoRootDirectory)
                {
                    if (exportMode)
                    {
                        errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidDirectoryOrFileName;
                    }
                    else
                    {
                        errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidRootOrEnvName;
                    }
                    errorString.ErrorType = InstallationNamingErrorType.Root;
                    return errorString;
                }
                else if (!Path.IsPathRooted(root))
                {
                    if (exportMode)
                    {
                        errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidDirectoryOrFileName;
                    }
                    else
                    {
                        errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidRootOrEnvName;
                    }
                    errorString.ErrorType = InstallationNamingErrorType.Root;
                    return errorString;
                }

                // Do not allow a second drive unless it is the second
                // and third characters (X:\).
                if (root.Length >= 2 && root[1] == ':')
                {
                    // If the second index contains a : by itself invalidate.
                    if (root.Length < 3 || root[2] != '\\')
                    {
                        if (exportMode)
                        {
                            errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidDirectoryOrFileName;
                        }
                        else
                        {
                            errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidRootOrEnvName;
                        }
                        errorString.ErrorType = InstallationNamingErrorType.Name;
                        return errorString;
                    }
                }

                // Otherwise ensure no other drive designators
                // are present anywhere along the chain.
                if (root.LastIndexOf(':') > 1)
                {
                    if (exportMode)
                    {
                        errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidDirectoryOrFileName;
                    }
                    else
                    {
                        errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidRootOrEnvName;
                    }
                    errorString.ErrorType = InstallationNamingErrorType.Name;
                    return errorString;
                }
            }
            catch (ArgumentException)
            {
                if (exportMode)
                {
                    errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidDirectoryOrFileName;
                }
                else
                {
                    errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidRootOrEnvName;
                }
                errorString.ErrorType = InstallationNamingErrorType.Name;
                return errorString;
            }

            return string.Empty;
        }

        /// <summary>
        /// This implements some higher level tests for preventing too much redundancy between
        /// cyletec environments, and allows for subpath checking which is disallowed by the
        /// installer, after running the more rudimentary tests.
        /// </summary>
        /// <param name="root">Shared path between one or more cyletec environments.</param>
        /// <param name="name">Final path name component for an environment located within root.</param>
        /// <param name="exportMode">Whether to perform export mode checks, which slightly relax requirements.</param>
        /// <returns>String containing NamingValidationResult describing any possible failure details.</returns>
        public NamingValidationResult ValidateNewEnvironmentNaming(string root, string name, bool exportMode = false)
        {
            // First ensure the root path and deeper trees are valid per all FS rules.
            NamingValidationResult errorString = ValidateNewEnvironmentLocation(root, exportMode);
            if (!string.IsNullOrEmpty(errorString.LocalizedErrorMessage))
            {
                return errorString;
            }

            // Eliminate the likelihood we're starting with a string null or empty value.
            if (Utils.IsStringMissing(name))
            {
                if (exportMode)
                {
                    errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidName;
                }
                else
                {
                    errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidEnvironmentName;
                }
                errorString.ErrorType = InstallationNamingErrorType.Name;
                return errorString;
            }

            // Check the environment name first against the installer naming policy.
            // Return an error if the name doesn't satisfy it.
            if (!Utils.IsValidEnvironmentName(name))
            {
                errorString.LocalizedErrorMessage = Messages.InstallerViewModel_NewEnvironmentNameContainSpaces;
                errorString.ErrorType = InstallationNamingErrorType.Name;
                return errorString;
            }

            // Build the final target path for the environment installation.
            string targetDir = null;
            try
            {
                targetDir = Path.Combine(root, name);
            }
            catch (ArgumentException)
            {
                errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidRootOrEnvName;
                errorString.ErrorType = InstallationNamingErrorType.Name;
                return errorString;
            }

            // Ensure all path components are acceptable on the host OS, and no subpath bypass occurs.
            if (!Utils.IsEnvironmentPathValid(root, name, false))
            {
                errorString.LocalizedErrorMessage = Messages.InstallerViewModel_NewInstallNamingNotValid;
                errorString.ErrorType = InstallationNamingErrorType.Name;
                return errorString;
            }

            // The combined path must be 4 to 240 characters long. For example, "C:\" plus "a"
            // gives 4.
            if ((targetDir.Length < 4) || (targetDir.Length > 240))
            {
                errorString.LocalizedErrorMessage = Messages.InstallerModel_PathTooLongOrTooShort;
                errorString.ErrorType = InstallationNamingErrorType.Root;
                return errorString;
            }

            targetDir = targetDir.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            if (!FileSystemUtils.IsFilenameValid(name))
            {
                if (exportMode)
                {
                    errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidName;
                }
                else
                {
                    errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidEnvironmentName;
                }
                errorString.ErrorType = InstallationNamingErrorType.Name;
                return errorString;
            }

            // Ensure the path to be created doesn't collide with any
            // pre-existing directory nor with any Cyletec environment.
            try
            {
                if (!exportMode)
                {
                    if (FileSystemUtils.DirectoryExists(targetDir))
                    {
                        errorString.LocalizedErrorMessage = Messages.InstallerViewModel_NewInstallEnvAlreadyExist;
                        errorString.ErrorType = InstallationNamingErrorType.Name;
                        return errorString;
                    }
                }

                // Hide this logic for non-Export mode.
                if (!exportMode)
                {
                    IList<IEnvironmentInfo> indexedEnvs = _recorder.Environments.ToList();
                    // The target may not lie inside any recorded environment.
                    if (indexedEnvs != null && indexedEnvs.Any(e => targetDir.IsSubPathOf(e.GetInstallationPath())))
                    {
                        errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidRootSubDirOfExistingEnv;
                        errorString.ErrorType = InstallationNamingErrorType.Root;
                        return errorString;
                    }
                }

                // With a trailing separator added, GetDirectoryName should give back the same
                // path. A mismatch means the path was normalized in some way, for example doubled
                // separators or trailing dots, so it is rejected.
                string root_check_result = Path.GetDirectoryName((targetDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.CurrentCulture) ? targetDir : targetDir + Path.DirectorySeparatorChar));
                if (string.IsNullOrEmpty(root_check_result) || !root_check_result.Equals(targetDir, StringComparison.CurrentCulture))
                {
                    errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidRootOrEnvName;
                    errorString.ErrorType = InstallationNamingErrorType.Name;
                    return errorString;
                }
            }
            catch (ArgumentNullException)
            {
                errorString.LocalizedErrorMessage = Messages.InstallerModel_InvalidRootOrEnvName;
                errorString.ErrorType = InstallationNamingErrorType.Name;
                return errorString;
            }
            catch (System.Security.SecurityException)
            {
                errorString.LocalizedErrorMessage = Messages.InstallerViewModel_NewInstallNamingNotValid;
                errorString.ErrorType = InstallationNamingErrorType.Name;
                return errorString;
            }
            catch (ArgumentException)
            {
                errorString.LocalizedErrorMessage = Messages.InstallerViewModel_NewInstallNamingNotValid;
                errorString.ErrorType = InstallationNamingErrorType.Name;
                return errorString;
            }
            catch (PathTooLongException)
            {
                errorString.LocalizedErrorMessage = Messages.InstallerModel_PathTooLongOrTooShort;
                errorString.ErrorType = InstallationNamingErrorType.Root;
                return errorString;
            }

            errorString.LocalizedErrorMessage = string.Empty;
            errorString.ErrorType = InstallationNamingErrorType.None;

            return errorString;
        }

        public IEnvironmentInfo CreateEnvironment()
        {
            return _services.Resolve<IEnvironmentInfo>();
        }
    }

    /// <summary>
    /// Pairs an error category with its localized message. ErrorType None and an empty message both
    /// mean success.
    /// </summary>
    public struct NamingValidationResult
    {
        public InstallationNamingErrorType ErrorType { get; set; }

        public string LocalizedErrorMessage { get; set; }

        /// <summary>No naming error.</summary>
        public static readonly NamingValidationResult Success = new NamingValidationResult();

        // Allows for seamless promotion from old msg string on arbitrary success/fail.
        public static implicit operator NamingValidationResult(string value)
        {
            return new NamingValidationResult() { ErrorType = string.IsNullOrEmpty(value) ? InstallationNamingErrorType.None : InstallationNamingErrorType.Name, LocalizedErrorMessage = value };
        }
    }
}
