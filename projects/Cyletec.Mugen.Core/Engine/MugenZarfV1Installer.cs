namespace Cyletec.Mugen
{
    using Cyletec.MegaZarf.v1;
    using Cyletec.NDI.Common.Models;
    using Cyletec.Zarf;
    using Cyletec.Zarf.v1;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ZarfPackage = Cyletec.Zarf.v1.Zarf;

    /// <summary>
    /// Installer for releases packaged as .zarf (PackagingFormat Zarf): extracts the package from the
    /// source folder, runs its ndi-instructions command lists through the zarf command processor and
    /// tracks every file it writes, so that the release can later be updated, rolled back or removed.
    /// A copy of each package's deploy-logic is kept in the application data folder, because
    /// uninstall and update need the instructions and rollback lists after the package is gone.
    /// </summary>
    public class MugenZarfV1Installer : MugenInstallerBase
    {
        private const string InstructionsFileName = "ndi-instructions.json";
        private const string RollbackFileName = "ndi-rollback.json";
        private const string DeployLogicFolder = "deploy-logic";
        private const string DeployBinFolder = "deploy-bin";

        private readonly ICommandProcessorFactory _commandProcessorFactory;
        private readonly IEnvironmentTrackingManager _trackingManagerFactory;

        public MugenZarfV1Installer(ICommandProcessorFactory commandProcessorFactory, IEnvironmentTrackingManager trackingManager)
        {
            _commandProcessorFactory = commandProcessorFactory;
            _trackingManagerFactory = trackingManager;
        }

        #region Application data copy of the deploy-logic

        /// <summary>
        /// Folder that holds the deploy-logic copies of a release: &lt;AppData&gt;/zarf/&lt;release id "N"&gt;
        /// (the name RecorderCleanup looks for), one numbered sub-folder per package.
        /// </summary>
        private static string GetAppDataZarfFolder(IRelease release)
        {
            return Path.Combine(Utils.NDIApplicationDataFolder, Utils.ZARF_PERM_STORAGE_FOLDER, release.Id.ToString("N").ToLowerInvariant());
        }

        /// <summary>
        /// Loads the packages of an installed release from the copy kept in application data: their
        /// instructions and rollback lists, with the copied deploy-logic (and deploy-bin when the
        /// logic needs it) as extraction locations. Empty when there is no copy.
        /// </summary>
        public static IList<ZarfPackage> LoadAppDataZarfDeployLogicCopy(IRelease release)
        {
            var zarfs = new List<ZarfPackage>();
            if (release == null)
            {
                return zarfs;
            }

            string root = GetAppDataZarfFolder(release);
            if (!Directory.Exists(root))
            {
                return zarfs;
            }

            foreach (var folder in Directory.GetDirectories(root).OrderBy(d => int.TryParse(Path.GetFileName(d), out int n) ? n : int.MaxValue))
            {
                string logic = Path.Combine(folder, DeployLogicFolder);
                string instructionsFile = Path.Combine(logic, InstructionsFileName);
                if (!File.Exists(instructionsFile))
                {
                    continue;
                }

                string bin = Path.Combine(folder, DeployBinFolder);
                Directory.CreateDirectory(bin);
                // The commands' temp folder ({fulldir-temp}, cleanTempDir) is a scratch folder
                // beside the copy, so that cleaning it leaves the copy in place.
                string temp = Path.Combine(folder, "temp");
                Directory.CreateDirectory(temp);

                string rollbackFile = Path.Combine(logic, RollbackFileName);
                zarfs.Add(new ZarfPackage
                {
                    Name = release.Name,
                    NdiInstructionsJson = JsonConvert.DeserializeObject<ZarfNdiInstructions>(File.ReadAllText(instructionsFile)),
                    NdiRollbackJson = File.Exists(rollbackFile)
                        ? JsonConvert.DeserializeObject<Zarf1NdiRollback>(File.ReadAllText(rollbackFile))
                        : new Zarf1NdiRollback(),
                    ExtractionInfo = new ExtractionInfo
                    {
                        ExtractionFolder = temp,
                        Locations = new Dictionary<ZarfContentFolderId, string>
                        {
                            { ZarfContentFolderId.DeployBin, bin },
                            { ZarfContentFolderId.DeployLogic, logic }
                        }
                    }
                });
            }

            return zarfs;
        }

        /// <summary>
        /// Replaces the application data copy of the release with the deploy-logic of the given
        /// (extracted) packages; the deploy-bin is copied too when the logic needs it.
        /// </summary>
        private static void WriteAppDataZarfDeployLogicCopy(IRelease release, IList<ZarfPackage> zarfs)
        {
            string root = GetAppDataZarfFolder(release);
            FileSystemUtils.SafeDirectoryDelete(root);

            for (int i = 0; i < zarfs.Count; i++)
            {
                var locations = zarfs[i].ExtractionInfo?.Locations;
                if (locations == null || !locations.ContainsKey(ZarfContentFolderId.DeployLogic))
                {
                    continue;
                }

                string folder = Path.Combine(root, i.ToString());
                FileSystemUtils.DirectoryCopy(locations[ZarfContentFolderId.DeployLogic], Path.Combine(folder, DeployLogicFolder), true, true);

                string bin = Path.Combine(folder, DeployBinFolder);
                if (zarfs[i].NdiInstructionsJson != null && zarfs[i].NdiInstructionsJson.LogicRequiresContentsFromBinFolder
                    && locations.ContainsKey(ZarfContentFolderId.DeployBin))
                {
                    FileSystemUtils.DirectoryCopy(locations[ZarfContentFolderId.DeployBin], bin, true, true);
                }
                else
                {
                    Directory.CreateDirectory(bin);
                }
            }
        }

        #endregion

        #region Package access

        /// <summary>
        /// Paths of the release's packages in the source folder.
        /// </summary>
        private IList<string> GetPackagePaths(IRelease release)
        {
            if (release.Pieces == null || !release.Pieces.Any())
            {
                throw new InstallerException(Localization.Installer_NoPiecePackage);
            }

            return release.Pieces.Select(p => Path.Combine(SourcePath ?? string.Empty, p.FileName)).ToList();
        }

        /// <summary>
        /// A new folder to extract a package into: the staging folder of the environment, or a
        /// folder in the system temp folder when there is no environment to stage in.
        /// </summary>
        private string GetExtractionFolder(IRelease release)
        {
            string folder;
            if (EnvironmentInfo == null && !release.IsGlobal && !(release.Family != null && release.Family.IsNDIComponent()))
            {
                do
                {
                    folder = Path.Combine(Path.GetTempPath(), "_ndi_" + Path.GetRandomFileName().Replace(".", "").Substring(0, 4));
                }
                while (Directory.Exists(folder));
            }
            else
            {
                folder = GetTaskTempFolder(release);
            }

            if (!FileSystemUtils.SafeDirectoryCreate(folder))
            {
                throw new InstallerException(Localization.Installer_NoTempStorage);
            }

            return folder;
        }

        /// <summary>
        /// The release's packages, extracted: taken from the shared extraction cache when a
        /// previous step (or installer) already extracted them, else extracted now and cached.
        /// </summary>
        private IList<ZarfPackage> GetExtractedZarfs(IRelease release)
        {
            var zarfs = internalCache.GetInMemoryZarfsForRelease(release);
            if (zarfs != null && zarfs.Any())
            {
                return zarfs;
            }

            zarfs = new List<ZarfPackage>();
            foreach (var path in GetPackagePaths(release))
            {
                if (!File.Exists(path))
                {
                    throw new InstallerException(string.Format(Localization.Installer_InvalidZarf, path), new FileNotFoundException(Localization.Installer_SourceDirNotFound, path));
                }

                string folder = GetExtractionFolder(release);
                try
                {
                    foreach (var zarf in Series1Zarf.LoadAndExtract(path, folder, null).Zarfs)
                    {
                        zarfs.Add(zarf);
                    }
                }
                catch (ZarfExceptionEx ex)
                {
                    FileSystemUtils.SafeDirectoryDelete(folder);
                    throw new InstallerException(string.Format(Localization.Installer_InvalidZarf, path) + Environment.NewLine +
                                                 string.Join(Environment.NewLine, ex.ErrorTree.ErrorMessages), ex);
                }
                catch (Exception ex)
                {
                    FileSystemUtils.SafeDirectoryDelete(folder);
                    throw new InstallerException(Localization.Installer_ErrorExtractingCorruptZarf + ": " + path, ex);
                }
            }

            internalCache.AddTempStorageTracking(GetHashCode(), release.Id, zarfs);
            return zarfs;
        }

        /// <summary>
        /// The packages of an installed release for removal: the application data copy, else a
        /// still extracted copy, else the package in the source folder.
        /// </summary>
        private IList<ZarfPackage> GetInstalledZarfs(IRelease release)
        {
            var zarfs = LoadAppDataZarfDeployLogicCopy(release);
            if (zarfs.Any())
            {
                return zarfs;
            }

            zarfs = internalCache.GetInMemoryZarfsForRelease(release);
            if (zarfs != null && zarfs.Any())
            {
                return zarfs;
            }

            if (release.Pieces != null && release.Pieces.Any() && GetPackagePaths(release).All(File.Exists))
            {
                return GetExtractedZarfs(release);
            }

            throw new InstallerException(Localization.Installer_ZarfNotCachedForUninstall);
        }

        /// <summary>
        /// The tracking manager for the release, or null when the installation is not tracked
        /// (DoNotTrack, or a release outside any environment that is no NDI component).
        /// </summary>
        private IEnvironmentTrackingManager CreateTrackingManager(IRelease release)
        {
            if (DoNotTrack || _trackingManagerFactory == null)
            {
                return null;
            }

            if (release.Family != null && release.Family.IsNDIComponent())
            {
                return _trackingManagerFactory.CreateInstanceForNDIComponent(
                    Utils.TokenReplacement(release.InstallDirectory, Utils.NDIInstallDirToken, Utils.NDIEntryAssemblyLocation));
            }

            return EnvironmentInfo == null ? null : _trackingManagerFactory.CreateInstance(EnvironmentInfo);
        }

        private PackageZarfInstallationContainer CreateContainer(IList<ZarfPackage> zarfs, IRelease release, IEnvironmentTrackingManager trackingManager)
        {
            return new PackageZarfInstallationContainer(new ZarfContainer { Zarfs = zarfs }, release)
            {
                TrackingManager = trackingManager,
                TaskTempFolder = zarfs.Select(z => z.ExtractionInfo?.ExtractionFolder).FirstOrDefault()
            };
        }

        #endregion

        #region Commands

        /// <summary>
        /// Runs a command list of one package in order; a command that does not succeed stops the
        /// list with an InstallerException carrying its exit code and error output.
        /// </summary>
        private void RunCommands(IEnumerable<Command> commands, ZarfPackage zarf, IRelease release, IEnvironmentTrackingManager trackingManager, CancellationToken cancellationToken)
        {
            if (commands == null)
            {
                return;
            }

            foreach (var command in commands)
            {
                cancellationToken.ThrowIfCancellationRequested();

                ICommandProcessor processor = trackingManager != null
                    ? _commandProcessorFactory.GetZarfCommandProcessor(trackingManager, release, command, cancellationToken)
                    : _commandProcessorFactory.GetZarfCommandProcessor(InstallRoot, release, command, cancellationToken);

                var locations = zarf.ExtractionInfo?.Locations;
                if (locations != null)
                {
                    processor.Locations = locations.Where(l => FileSystemUtils.DirectoryExists(l.Value)).ToDictionary(l => l.Key, l => l.Value);
                }
                processor.TempLocation = zarf.ExtractionInfo?.ExtractionFolder;
                processor.RollbackData = zarf.NdiRollbackJson;
                processor.StandardOutput += m => Logger.Instance.Log(m, ErrorLevel.OutputTrace, false);
                processor.ErrorOutput += m => Logger.Instance.Log(m, ErrorLevel.ErrorTrace, false);

                processor.Execute();

                if (!processor.Succeeded)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    throw new InstallerException(string.Format("{0}: {1} {2} ({3}) {4}",
                        Localization.Installer_InstallerFailed,
                        command.Handler,
                        command.CmdSpecifier,
                        processor.ExitCode,
                        processor.ErrorOutputText).Trim());
                }
            }
        }

        private static Zarf1NdiRollback RollbackOf(ZarfPackage zarf)
        {
            return zarf.NdiRollbackJson ?? new Zarf1NdiRollback();
        }

        #endregion

        #region IInstaller

        public override int GetInstallationMaxPathLen(string path, IRelease release)
        {
            // Same rule as the legacy installer: the install directory under path plus the
            // deepest relative path of the release, plus the joining separator.
            int deepestPath = release.DeepestPathLength;
            int result;

            if (release.IsGlobal || Path.IsPathRooted(release.InstallDirectory) || CommandExpander.MACROS.Any(macro => release.InstallDirectory.Contains(macro)))
            {
                result = CommandExpander
                            .ExpandWindowsEnvironmentVariables(CommandExpander.ExpandMugenTokens(path, release, release.InstallDirectory))
                            .Length;
            }
            else
            {
                result = Path.Combine(path, CommandExpander.ExpandWindowsEnvironmentVariables(release.InstallDirectory)).Length;
            }

            return result + deepestPath + 1;
        }

        /// <summary>
        /// Reads the metadata of a mega-zarf into the import configuration: the passthrough manifest,
        /// the install order, the environment name and location with their lock flags, the SDKs.
        /// </summary>
        public override void LoadEnvironmentMetadata(FileEnvironmentImportConfiguration configuration, Cyletec.NDI.Utilities.IProgress<int, string> progress)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            progress?.Report(0, configuration.Filename);
            var megaZarf = LoadMegaZarf(configuration.Filename, () => Series1Zarf.Load(configuration.Filename, progress));
            FillImportConfiguration(configuration, megaZarf);

            using (var zip = Ionic.Zip.ZipFile.Read(configuration.Filename))
            {
                configuration.BinariesIncluded = zip.Entries.Any(e => !e.IsDirectory && e.FileName.StartsWith("content/", StringComparison.OrdinalIgnoreCase));
            }

            progress?.Report(100, configuration.Filename);
        }

        /// <summary>
        /// Writes the environment as a mega-zarf: the packages named in the configuration (looked up
        /// in its cache folder), the serialized manifest and the install options.
        /// </summary>
        public override void ExportEnvironment(FileEnvironmentExportConfiguration configuration, Cyletec.NDI.Utilities.IProgress<int, string> progress)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            var environment = configuration.EnvironmentInformation;
            var instructions = new MegaZarfInstructions
            {
                CreatedBy = configuration.CreatedBy ?? string.Empty,
                InstallOptions = new InstallOptions
                {
                    RootFolder = new PathComponent { Path = environment?.Root ?? string.Empty, IsLocked = !configuration.AllowLocationOverride },
                    EnvironmentName = new PathComponent { Path = environment?.Name ?? string.Empty, IsLocked = !configuration.AllowNameOverride },
                    Notes = configuration.Description,
                    SdkIds = environment?.SdkIds.ToList() ?? new List<Guid>()
                }
            };

            var packages = (configuration.ReleaseFilenames ?? new List<string>())
                .Select(f => Path.IsPathRooted(f) ? f : Path.Combine(configuration.CacheLocation ?? string.Empty, f))
                .ToList();

            progress?.Report(0, configuration.Filename);
            Series1Zarf.CreateMegaZarf(configuration.Filename, packages, progress, instructions, configuration.SerializedManifest, configuration.IncludeBinaries);
            progress?.Report(100, configuration.Filename);
        }

        /// <summary>
        /// Reads the mega-zarf like LoadEnvironmentMetadata and extracts the packages it carries into
        /// the configuration's cache folder, where the installation then finds them.
        /// </summary>
        public override void ImportEnvironment(FileEnvironmentImportConfiguration configuration, Cyletec.NDI.Utilities.IProgress<int, string> progress)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (string.IsNullOrEmpty(configuration.CacheLocation))
            {
                throw new InstallerException(Localization.Installer_NoSourceLocation);
            }

            FileSystemUtils.SafeDirectoryCreate(configuration.CacheLocation);
            progress?.Report(0, configuration.Filename);
            var megaZarf = LoadMegaZarf(configuration.Filename, () => Series1Zarf.LoadAndExtract(configuration.Filename, configuration.CacheLocation, progress));
            FillImportConfiguration(configuration, megaZarf);
            configuration.BinariesIncluded = megaZarf.MegaZarfFormat == MegaZarfFormat.MegaZarf;
            progress?.Report(100, configuration.Filename);
        }

        private static MegaZarfContainer LoadMegaZarf(string fileName, Func<ZarfContainer> load)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                throw new InstallerException(Localization.InstallerModel_CorruptedMegaZarf, new FileNotFoundException(fileName, fileName));
            }

            ZarfContainer container;
            try
            {
                container = load();
            }
            catch (ZarfExceptionEx ex)
            {
                throw new InstallerException(Localization.InstallerModel_CorruptedMegaZarf + Environment.NewLine +
                                             string.Join(Environment.NewLine, ex.ErrorTree.ErrorMessages), ex);
            }

            var megaZarf = container as MegaZarfContainer;
            if (megaZarf == null)
            {
                throw new InstallerException(Localization.InstallerModel_CorruptedMegaZarf);
            }

            return megaZarf;
        }

        private static void FillImportConfiguration(FileEnvironmentImportConfiguration configuration, MegaZarfContainer megaZarf)
        {
            var instructions = megaZarf.Instructions ?? new MegaZarfInstructions();
            var options = instructions.InstallOptions ?? new InstallOptions();

            configuration.CreatedBy = instructions.CreatedBy;
            configuration.SerializedManifest = megaZarf.Manifest;
            configuration.ReleaseFilenames = instructions.InstallOrder;
            configuration.EnvironmentLocation = options.RootFolder?.Path;
            configuration.EnvironmentName = options.EnvironmentName?.Path;
            configuration.AllowLocationOverride = options.RootFolder == null || !options.RootFolder.IsLocked;
            configuration.AllowNameOverride = options.EnvironmentName == null || !options.EnvironmentName.IsLocked;
            configuration.Description = options.Notes;
            configuration.SdkIds = options.SdkIds;
        }

        /// <summary>
        /// Files of the release whose content differs from what the installation tracked, as found
        /// through the environment's file trackers.
        /// </summary>
        public override Task<List<string>> SearchUserModifiedFilesAsync(IRelease release)
        {
            return Task.Run(() =>
            {
                var modified = new List<string>();
                if (EnvironmentInfo == null || DoNotTrack)
                {
                    return modified;
                }

                foreach (var zarf in LoadAppDataZarfDeployLogicCopy(release))
                {
                    var rollback = RollbackOf(zarf);
                    var files = (rollback.SigUnchanged ?? new List<FileInventory>()).Select(f => f.Filename)
                        .Concat(rollback.SigModified ?? new List<string>());
                    foreach (var file in files.Where(f => !string.IsNullOrWhiteSpace(f)).Distinct())
                    {
                        if (!ReleaseFileTracking.TrackerExists(EnvironmentInfo, release, file))
                        {
                            continue;
                        }

                        var tracker = ReleaseFileTracking.Load(EnvironmentInfo, release, file, false);
                        if (tracker != null && File.Exists(tracker.EnvironmentFileFullPath) && tracker.IsFileModifiedSinceLastInstallation)
                        {
                            modified.Add(tracker.EnvironmentFileFullPath);
                        }
                    }
                }

                return modified;
            });
        }

        /// <summary>
        /// The packages' warnings to show before installing (WarningBeforeInstall of their metadata).
        /// </summary>
        public override Task<List<string>> GetPreInstallReleaseInstructionsAsync(IRelease release)
        {
            return Task.Run(() =>
            {
                var texts = new List<string>();
                if (release?.Pieces == null)
                {
                    return texts;
                }

                foreach (var path in GetPackagePaths(release).Where(File.Exists))
                {
                    foreach (var zarf in Series1Zarf.Load(path, null).Zarfs)
                    {
                        var text = zarf.NdiMetadataJson?.WarningBeforeInstall;
                        if (text != null && text.Any())
                        {
                            texts.Add(text.GetTextForCurrentUILanguageOrFirst());
                        }
                    }
                }

                return texts;
            });
        }

        /// <summary>
        /// The packages' texts to show after the step: the post-removal text after an uninstall,
        /// else the post-install text.
        /// </summary>
        public override Task<List<string>> GetPostInstallReleaseInstructionsAsync(IRelease release)
        {
            return Task.Run(() =>
            {
                var texts = new List<string>();
                if (release == null)
                {
                    return texts;
                }

                IList<ZarfPackage> zarfs = internalCache.GetInMemoryZarfsForRelease(release);
                if (zarfs == null || !zarfs.Any())
                {
                    zarfs = LoadAppDataZarfDeployLogicCopy(release);
                }

                foreach (var instructions in zarfs.Select(z => z.NdiInstructionsJson).Where(i => i != null))
                {
                    var text = release.Action == InstallerAction.Uninstall
                        ? instructions.Uninstall?.PostRemovalText
                        : instructions.Install?.PostInstallText;
                    if (text != null && text.Any())
                    {
                        texts.Add(text.GetTextForCurrentUILanguageOrFirst());
                    }
                }

                return texts;
            });
        }

        /// <summary>
        /// Extracts the packages (kept for the install step) and runs their prerequisite commands;
        /// a failing prerequisite refuses the installation.
        /// </summary>
        public override Task PreInstallAsync(IRelease release, CancellationToken cancellationToken) =>
            RunStepAsync(release, GetExtractedZarfs, i => i?.Prerequisites?.CommandList, Localization.Installer_PreCheckFailed, null, cancellationToken);

        /// <summary>
        /// Runs the uninstall prerequisite commands of the installed packages.
        /// </summary>
        public override Task PreUninstallAsync(IRelease release, CancellationToken cancellationToken) =>
            RunStepAsync(release, GetInstalledZarfs, i => i?.UninstallPrerequisites?.CommandList, Localization.Installer_PreCheckFailed, null, cancellationToken);

        /// <summary>
        /// Runs the post-install commands; the extracted packages are removed afterwards when long
        /// term caching is off.
        /// </summary>
        public override Task PostInstallAsync(IRelease release, CancellationToken cancellationToken) =>
            RunStepAsync(release, GetExtractedZarfs, i => i?.PostInstall?.CommandList, Localization.Installer_PostInstallFailed, (zarfs, trackingManager) =>
            {
                if (DisableLongTermCaching)
                {
                    CreateContainer(zarfs, release, trackingManager).DeleteExtractedFiles();
                }
            }, cancellationToken);

        /// <summary>
        /// One step of command lists, on a worker thread: for each of the release's packages (as
        /// <paramref name="zarfsOf"/> finds them) the list that <paramref name="commandsOf"/> picks
        /// from its instructions. A failing command is reported as <paramref name="failure"/>, then its
        /// message; <paramref name="cleanup"/> runs afterwards, whatever the outcome.
        /// </summary>
        private Task RunStepAsync(IRelease release, Func<IRelease, IList<ZarfPackage>> zarfsOf, Func<ZarfNdiInstructions, IEnumerable<Command>> commandsOf,
            string failure, Action<IList<ZarfPackage>, IEnvironmentTrackingManager> cleanup, CancellationToken cancellationToken)
        {
            if (release == null)
            {
                throw new ArgumentNullException(nameof(release));
            }

            return Task.Run(() =>
            {
                var zarfs = zarfsOf(release);
                var trackingManager = CreateTrackingManager(release);
                try
                {
                    foreach (var zarf in zarfs)
                    {
                        RunCommands(commandsOf(zarf.NdiInstructionsJson), zarf, release, trackingManager, cancellationToken);
                    }
                }
                catch (InstallerException ex)
                {
                    throw new InstallerException(failure + ": " + ex.Message, ex);
                }
                finally
                {
                    cleanup?.Invoke(zarfs, trackingManager);
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Installs the release: prepares the tracking of an update, records a recovery point for
        /// every file the package touches, runs the install commands (undoing them when one fails,
        /// as the package's RollBack asks) and records the final file signatures. Then keeps the
        /// deploy-logic copy in application data.
        /// </summary>
        public override Task InstallAsync(IRelease release, CancellationToken cancellationToken)
        {
            if (release == null)
            {
                throw new ArgumentNullException(nameof(release));
            }

            bool isGlobal = release.IsGlobal || (release.Family != null && release.Family.IsNDIComponent());
            ValidateProperties(isGlobal);

            return Task.Run(() =>
            {
                var zarfs = GetExtractedZarfs(release);
                var trackingManager = CreateTrackingManager(release);
                var container = CreateContainer(zarfs, release, trackingManager);

                if (trackingManager != null
                    && (release.Action == InstallerAction.Update || release.Action == InstallerAction.Dependency)
                    && release.Family != null)
                {
                    var previous = release.Family.ReleaseInstalled;
                    if (previous != null && previous.Id != release.Id && previous.PackagingFormat == PackagingFormat.Zarf)
                    {
                        trackingManager.PrepareEnvironmentForReleaseUpdate(zarfs, release, previous);
                    }
                }

                for (int i = 0; i < container.ZarfCount; i++)
                {
                    container.SetTargetZarfByIndex(i);
                    var zarf = container.TargetZarf;
                    var rollback = RollbackOf(zarf);

                    trackingManager?.CreatePreInstallRecovery(rollback, release);
                    try
                    {
                        RunCommands(zarf.NdiInstructionsJson?.Install?.CommandList, zarf, release, trackingManager, cancellationToken);
                    }
                    catch (Exception)
                    {
                        UndoFailedInstall(zarf, release, trackingManager);
                        throw;
                    }

                    if (trackingManager != null && !trackingManager.TryUpdatePostInstallRecovery(rollback, release, out List<string> failedFiles))
                    {
                        Logger.Instance.Log(Localization.Installer_RollbackFailedFiles + Environment.NewLine + string.Join(Environment.NewLine, failedFiles), ErrorLevel.Warning);
                    }

                    ((IProgress<int>)release).Report((i + 1) * container.PercentagePerZarf);
                }

                if (!DoNotTrack)
                {
                    WriteAppDataZarfDeployLogicCopy(release, zarfs);
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Undoes what a failed install command list changed: the package's uninstall commands when
        /// its RollBack says TryUninstall, else the tracked files are restored (or deleted when they
        /// had no earlier version). Errors here are logged; the install failure is what is reported.
        /// </summary>
        private void UndoFailedInstall(ZarfPackage zarf, IRelease release, IEnvironmentTrackingManager trackingManager)
        {
            try
            {
                if (zarf.NdiInstructionsJson?.Install?.RollBack == Install.RollbackAction.TryUninstall)
                {
                    RunCommands(zarf.NdiInstructionsJson.Uninstall?.CommandList, zarf, release, trackingManager, CancellationToken.None);
                }
                else if (trackingManager != null)
                {
                    trackingManager.TryRollbackFiles(RollbackOf(zarf), release, true, out IList<string> failed, CancellationToken.None, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex, true);
            }
        }

        /// <summary>
        /// Removes the release with the packages' uninstall commands (their uninstallCopiedFiles
        /// restores the tracked files); a package without uninstall commands gets its tracked files
        /// rolled back directly. A rollback first moves the tracking back to the release it returns to.
        /// </summary>
        public override Task UninstallAsync(IRelease release, UninstallationMode mode, CancellationToken cancellationToken)
        {
            if (release == null)
            {
                throw new ArgumentNullException(nameof(release));
            }

            return Task.Run(() =>
            {
                var zarfs = GetInstalledZarfs(release);
                var trackingManager = CreateTrackingManager(release);

                if (trackingManager != null && release.Action == InstallerAction.Rollback && release.Family != null)
                {
                    var target = release.Family.RollbackRelease;
                    if (target != null)
                    {
                        trackingManager.PrepareEnvironmentForReleaseUpdate(zarfs, release, target);
                    }
                }

                foreach (var zarf in zarfs.Reverse())
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var commands = zarf.NdiInstructionsJson?.Uninstall?.CommandList;
                    if (commands != null && commands.Any())
                    {
                        RunCommands(commands, zarf, release, trackingManager, cancellationToken);
                    }
                    else if (trackingManager != null)
                    {
                        if (!trackingManager.TryRollbackFiles(RollbackOf(zarf), release, true, out IList<string> failed, cancellationToken))
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            throw new InstallerException(Localization.Installer_RollbackFailedFiles + Environment.NewLine + string.Join(Environment.NewLine, failed));
                        }
                    }
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Deletes the folder (an environment's install root) and the extraction folders still kept
        /// for releases.
        /// </summary>
        public override Task DeleteInstallRootAsync(string folder, CancellationToken cancellationToken, Cyletec.NDI.Utilities.IProgress<int, string> progress)
        {
            if (string.IsNullOrEmpty(folder))
            {
                throw new ArgumentNullException(nameof(folder));
            }

            return Task.Run(() =>
            {
                progress?.Report(0, folder);
                internalCache.CleanUp();
                cancellationToken.ThrowIfCancellationRequested();
                if (!FileSystemUtils.SafeDirectoryDelete(folder))
                {
                    throw new InstallerException(Localization.InstallerViewModel_DeleteEnvironmentFailed + " " + folder);
                }
                progress?.Report(100, folder);
            }, cancellationToken);
        }

        #endregion
    }
}
