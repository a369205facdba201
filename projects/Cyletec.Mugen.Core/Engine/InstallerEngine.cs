/*
 * Turns the releases chosen on the context's families into an ordered sequence and carries that
 * sequence through checks, cache downloads, pre-checks, the install or removal step, recording and
 * post-install, with an optional environment export at the end. InstallationSequence is rebuilt
 * from the families' current selections on every read, while each release's Status is stored on
 * the shared release object, so one phase's result steers the next: downloads, pre-checks and the
 * main loop all skip releases left failed or cancelled. The current environment, set through
 * SetEnvironment, is shared by the path checks, installer setup, recording and the recovery file.
 * Call SetEnvironment before RunAsync whenever local releases are selected. Recovery and export
 * read that same environment afterwards.
 */
namespace Cyletec.Mugen
{
    using Cyletec.Mugen.Extensions;
    using Cyletec.Mugen.Serializers;
    using Cyletec.NDI.Common.Models;
    using Cyletec.NDI.Connectivity;
    using Cyletec.NDI.Infrastructure.Downloads;
    using Cyletec.NDI.UI.Dialogs;
    using Cyletec.NDI.Utilities;
    using Cyletec.Zarf;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The installer engine: works on one context (the manifest joined with the recorder) and one
    /// environment. The caller selects releases on the context's families (ReleaseSelected, Action);
    /// the families pull in their dependencies, and the engine runs the resulting sequence: checks,
    /// download of the pieces missing from the cache, pre-checks, install / update / reinstall /
    /// uninstall / rollback through the installer of each release's packaging format, recording in
    /// the recorder, post-install steps. The sequence is kept on disk until every release is done,
    /// so that a failed run can be recovered.
    /// </summary>
    public class InstallerEngine : IInstallerEngine
    {
        /// <summary>
        /// Every file the engines downloaded into the cache (InstallerState deletes them when the
        /// cache is not kept).
        /// </summary>
        public static ConcurrentBag<string> FilesDownloaded { get; } = new ConcurrentBag<string>();

        /// <summary>
        /// Supplies the families, releases, base URL and environments. SetEnvironment and
        /// ExportEnvironmentAsync add environments to it when it lacks them.
        /// </summary>
        private readonly IManifest _context;
        /// <summary>
        /// Records what is actually installed. Installs, removals and environment creation write
        /// here, and the export reads installed ids from here before the context's copy of the
        /// environment.
        /// </summary>
        private readonly IRecorder _recorder;
        private readonly IInstallerFactory _installerFactory;
        private readonly ICacheManager _cacheManager;
        private readonly IEnvironmentService _environmentService;
        private readonly IManifestParser _manifestParser;
        private readonly IMessageDispatcher _messageDispatcher;

        /// <summary>
        /// Null until SetEnvironment succeeds. While null, installers receive the entry assembly
        /// location as their install root, and RunPreInstallationTasks rejects a sequence that
        /// holds local non-component releases.
        /// </summary>
        private IEnvironmentInfo _environment;
        /// <summary>
        /// Set only by a successful TrySetRecovery. SetEnvironment, PurgeRecovery and every new
        /// TrySetRecovery attempt clear it.
        /// </summary>
        private bool _recoverySet;

        public InstallerEngine(IManifest context,
                               IServerInfo server,
                               IRecorder recorder,
                               IInstallerFactory installerFactory,
                               ICacheManager cacheManager,
                               IEnvironmentService environmentService,
                               IManifestParser manifestParser,
                               IMessageDispatcher messageDispatcher)
        {
            // Only the context is required. A null server leaves IsAuthenticated false and makes
            // CanDownload false, so releases missing from the cache fail their download.
            _context = context ?? throw new ArgumentNullException(nameof(context));
            Server = server;
            _recorder = recorder;
            _installerFactory = installerFactory;
            _cacheManager = cacheManager;
            _environmentService = environmentService;
            _manifestParser = manifestParser;
            _messageDispatcher = messageDispatcher;

            IsAuthenticated = server != null && server.IsAuthenticated;
            RequireDependencyValidation = true;
            // Five downloads at once by default. A value of 0 still allows one, because
            // DownloadUserSelectedReleasesAsync raises it to at least 1.
            ConcurrentDownloads = 5;
        }

        #region State

        public IMugenContext ActiveContext => _context;

        public IServerInfo Server { get; }

        public bool IsAuthenticated { get; set; }

        public CultureInfo CurrentCulture { get; set; }

        public bool DisableLongTermCaching { get; set; }

        public uint ConcurrentDownloads { get; set; }

        public bool RequireDependencyValidation { get; set; }

        public UserDefinedEnvironmentExportConfiguration ExportEnvironmentConfiguration { get; set; }

        public IEnvironmentInfo GetCurrentEnvironment()
        {
            return _environment;
        }

        /// <summary>
        /// Lets a new engine inherit an earlier engine's settings and environment, so the second
        /// engine resolves that environment through its own context.
        /// </summary>
        public void CopyInternalState(IInstallerEngine ancestor)
        {
            if (ancestor == null)
            {
                return;
            }

            // The flags are ORed, so authentication already gained by either engine is kept.
            IsAuthenticated = ancestor.IsAuthenticated || IsAuthenticated;
            CurrentCulture = ancestor.CurrentCulture;
            DisableLongTermCaching = ancestor.DisableLongTermCaching;
            ConcurrentDownloads = ancestor.ConcurrentDownloads;
            RequireDependencyValidation = ancestor.RequireDependencyValidation;
            ExportEnvironmentConfiguration = ancestor.ExportEnvironmentConfiguration;

            var environment = ancestor.GetCurrentEnvironment();
            if (environment != null)
            {
                // Goes through this engine's SetEnvironment, so the stored environment is this
                // context's entry rather than the ancestor's object. A failure throws instead of
                // being returned.
                SetEnvironment(environment).ThrowIfFailure();
            }
        }

        #endregion

        #region Environments

        public RequestResult SetEnvironment(IEnvironmentInfo environment)
        {
            if (environment == null)
            {
                return new RequestResult(Localization.InstallerModel_InvalidRootOrEnvName, RequestResult.Result.InvalidRequest);
            }

            try
            {
                // An unknown environment is added as a clone. For an id the context already holds,
                // the argument is used only for its Id and the context's existing entry wins.
                if (!_context.Environments.ContainsKey(environment.Id))
                {
                    _context.AddEnvironment(environment.Clone(null));
                }

                // Later changes therefore apply to the context's instance, never to the object the
                // caller passed in.
                _environment = _context.Environments[environment.Id];
                _context.SetEnvironment(_environment);
                // The recovery file belongs to one environment, so switching environments drops
                // any recovery selection.
                _recoverySet = false;
                return RequestResult.Success;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex, true);
                return new RequestResult(ex.Message, RequestResult.Result.Failed);
            }
        }

        /// <summary>
        /// Builds the environment in memory and adds it to the context only. The folder on disk and
        /// the recorder entry come from the CreateEnvironment(IEnvironmentInfo) overload.
        /// </summary>
        public IEnvironmentInfo CreateEnvironment(string environmentName, string installRoot, IEnumerable<IRelease> sdks)
        {
            var environment = _environmentService.CreateEnvironment();
            environment.Name = environmentName;
            environment.Root = installRoot;
            environment.UseDate = DateTime.Now;

            // Null SDKs are dropped. The platforms are the distinct union of every SDK's platform
            // refs, including SDKs that have no family.
            var sdkList = (sdks ?? Enumerable.Empty<IRelease>()).Where(s => s != null).ToList();
            environment.PlatformIds = sdkList.SelectMany(s => s.PlatformRefs).Distinct().ToList();
            // Keeps one SDK per family, namely the last one listed. For example, [A1 of F, A2 of
            // F, B1 of G] gives AddSdk(F, A2) and AddSdk(G, B1).
            foreach (var sdk in sdkList.Where(s => s.Family != null).GroupBy(s => s.Family.Id).Select(g => g.Last()))
            {
                environment.AddSdk(sdk.Family.Id, sdk.Id);
            }

            _context.AddEnvironment(environment);
            return environment;
        }

        /// <summary>
        /// Creates the environment for real: its folder on disk and its entry in the recorder.
        /// </summary>
        public bool CreateEnvironment(IEnvironmentInfo environment)
        {
            if (environment == null)
            {
                return false;
            }

            try
            {
                // Unlike SetEnvironment, an unknown environment is added as the object itself, not
                // a clone.
                if (!_context.Environments.ContainsKey(environment.Id))
                {
                    _context.AddEnvironment(environment);
                }

                // If the folder cannot be created, the method returns false before the recorder is
                // touched.
                if (!FileSystemUtils.SafeDirectoryCreate(environment.GetInstallationPath()))
                {
                    return false;
                }

                return _recorder.RecordEnvironment(environment);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex, true);
                return false;
            }
        }

        public RequestResult UpdateEnvironment(IEnvironmentInfo updatedEnvironment)
        {
            // Only environments already recorded can be updated. A new one has to go through
            // CreateEnvironment first.
            if (updatedEnvironment == null || !updatedEnvironment.IsRecorded)
            {
                return new RequestResult(Localization.InstallerModel_InvalidRootOrEnvName, RequestResult.Result.InvalidRequest);
            }

            try
            {
                // The index is saved only after the recorder accepts the environment, so a failed
                // record leaves the index unchanged.
                if (!_recorder.RecordEnvironment(updatedEnvironment))
                {
                    return new RequestResult(RequestResult.Result.Failed);
                }

                _recorder.SaveEnvironmentIndex(updatedEnvironment);
                return RequestResult.Success;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex, true);
                return new RequestResult(ex.Message, RequestResult.Result.Failed);
            }
        }

        #endregion

        #region Installation sequence

        /// <summary>
        /// Rollback counts as a removal everywhere this is used: ordering, path and space checks,
        /// dependency validation, downloads and pre-checks.
        /// </summary>
        private static bool IsRemoval(IRelease release)
        {
            return release.Action == InstallerAction.Uninstall || release.Action == InstallerAction.Rollback;
        }

        /// <summary>
        /// The selected releases of the families that have an action: removals first (dependents
        /// before what they depend on), then the installations in installation order.
        /// </summary>
        public List<IRelease> InstallationSequence
        {
            get
            {
                // Distinct drops a release that two families both select. Selection changes show
                // up on the next read, while statuses stay on the release objects.
                var selected = _context.Families
                    .Where(f => f.ReleaseSelected != null && f.Action != InstallerAction.NoAction)
                    .Select(f => f.ReleaseSelected)
                    .Distinct()
                    .ToList();

                // Deepest releases are removed first. A release at dependency depth 2 goes before
                // one at depth 0, so dependents leave before what they rely on.
                var removals = selected.Where(IsRemoval).OrderByDescending(r => r.DependencyDepth);
                var installations = OrderReleasesForInstallation(selected.Where(r => !IsRemoval(r)).ToList());
                return removals.Concat(installations).ToList();
            }
        }

        public List<IFamily> InstallationSequenceByFamily
        {
            get { return InstallationSequence.Select(r => r.Family).Distinct().ToList(); }
        }

        /// <summary>
        /// Orders releases for installation: by dependency depth, then each release is placed after
        /// every release that InstallationOrderComparer says must come before it.
        /// </summary>
        public static IList<IRelease> OrderReleasesForInstallation(IList<IRelease> releases)
        {
            // Null input gives an empty list rather than an exception.
            var ordered = new List<IRelease>();
            if (releases == null)
            {
                return ordered;
            }

            var comparer = new InstallationOrderComparer(releases);
            // OrderBy is stable, so releases at equal depth keep their input order before the
            // insertion pass runs.
            foreach (var release in releases.OrderBy(r => r.DependencyDepth))
            {
                // Each release is inserted just after the last already-placed release that the
                // comparer ranks before it, or at the front if there is none.
                int position = 0;
                for (int i = 0; i < ordered.Count; i++)
                {
                    // Trace: ordered is [X, Y], Compare(R, X) > 0 and Compare(R, Y) <= 0. Position
                    // becomes 1, giving [X, R, Y]. The scan runs over the whole list each time, so
                    // the cost is quadratic in the release count.
                    if (comparer.Compare(release, ordered[i]) > 0)
                    {
                        position = i + 1;
                    }
                }

                ordered.Insert(position, release);
            }

            return ordered;
        }

        /// <summary>
        /// Marks the release, and every release of the sequence that needs it to install (install
        /// dependency or add-on parent), as cancelled; releases that already failed keep their status.
        /// </summary>
        public void CancelDependentPackagesToInstall(IRelease unavailableDependencyPackage)
        {
            if (unavailableDependencyPackage == null)
            {
                return;
            }

            // A release matches if it is the unavailable release itself, has an install dependency
            // on it, or has it among its add-on parents.
            foreach (var release in InstallationSequence.Where(r => r == unavailableDependencyPackage
                                                                    || r.HasInstallDependencyOn(unavailableDependencyPackage)
                                                                    || r.AddOnParents.Contains(unavailableDependencyPackage)))
            {
                // A release already failed or cancelled keeps both its status and its message.
                if (IsFailedOrCancelled(release))
                {
                    continue;
                }

                release.Status = ReleaseInstallationStatus.Cancelled;
                // The unavailable release keeps whatever message its caller set. Only its
                // dependents get the dependency error naming it.
                if (release != unavailableDependencyPackage)
                {
                    release.StatusMessage = string.Format(Localization.DomainModel_DependencyError, unavailableDependencyPackage.Name);
                }
            }
        }

        /// <summary>
        /// Lists the statuses that make downloads, pre-checks and the main loop pass a release
        /// over.
        /// </summary>
        private static bool IsFailedOrCancelled(IRelease release)
        {
            switch (release.Status)
            {
                case ReleaseInstallationStatus.Cancelled:
                case ReleaseInstallationStatus.DownloadFailed:
                case ReleaseInstallationStatus.PrecheckFailed:
                case ReleaseInstallationStatus.InstallationFailed:
                case ReleaseInstallationStatus.PostInstallionFailed:
                case ReleaseInstallationStatus.UninstallFailed:
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        #region Checks

        /// <summary>
        /// With no environment, paths are measured from the entry assembly location, matching the
        /// install root GetInstaller gives.
        /// </summary>
        private string EnvironmentPath => _environment?.GetInstallationPath() ?? Utils.NDIEntryAssemblyLocation;

        public RequestResult CheckMaxPathOverflowInInstallationList()
        {
            return CheckMaxPathOverflowInPackageList(EnvironmentPath, InstallationSequence.Where(r => !IsRemoval(r)));
        }

        public RequestResult CheckMaxPathOverflowInPackageList(string path, IEnumerable<IRelease> PackageList)
        {
            var tooLong = new List<string>();
            foreach (var release in PackageList ?? Enumerable.Empty<IRelease>())
            {
                // Releases with no compatible installer are skipped here rather than reported.
                // GetInstaller throws for them later.
                var installer = _installerFactory.CreateCompatibleInstance(release);
                if (installer == null)
                {
                    continue;
                }

                // A release is flagged when either its installation path or its temp path reaches
                // MAX_PATH. All flagged names go into a single comma-separated message.
                if (installer.GetInstallationMaxPathLen(path, release) >= Utils.MAX_PATH
                    || installer.GetTempMaxPathLen(path, release) >= Utils.MAX_PATH)
                {
                    tooLong.Add(release.Name);
                }
            }

            if (tooLong.Any())
            {
                return new RequestResult(Localization.Installer_InstallPathTooLong + ": " + string.Join(", ", tooLong), RequestResult.Result.InvalidRequest);
            }

            return RequestResult.Success;
        }

        public RequestResult CheckPackagePathsForNewEnvironment(IEnvironmentInfo environment)
        {
            if (environment == null)
            {
                return new RequestResult(Localization.InstallerModel_InvalidRootOrEnvName, RequestResult.Result.InvalidRequest);
            }

            // Measures the sequence against the given environment's path instead of the current
            // one, before that environment is used.
            return CheckMaxPathOverflowInPackageList(environment.GetInstallationPath(), InstallationSequence.Where(r => !IsRemoval(r)));
        }

        /// <summary>
        /// Space the sequence needs: the cache for the pieces still to download, the environment for
        /// the local releases, the user temp for the largest global release, and the environment
        /// temp (largest local release at least, all of them at most).
        /// </summary>
        public InstallationSpaceRequirements GetSpaceRequired()
        {
            var installations = InstallationSequence.Where(r => !IsRemoval(r)).ToList();
            string cache = _cacheManager.CacheLocation;

            // LINQ Sum has no ulong overload, so sizes are summed as decimal and cast back.
            ulong cacheSpace = (ulong)installations.Where(r => !r.IsPackageInCache(cache)).Sum(r => (decimal)r.RawSize);
            var local = installations.Where(r => !r.IsGlobal).ToList();
            ulong environmentSpace = (ulong)local.Sum(r => (decimal)r.RawSize);
            // DefaultIfEmpty(0) keeps Max from throwing when nothing qualifies. Example: A local
            // 100 not cached, B global 50 cached, C local 30 not cached gives cache 130,
            // environment 130, user temp 50, and environment temp between 100 and 130.
            ulong userTemp = installations.Where(r => r.IsGlobal).Select(r => r.RawSize).DefaultIfEmpty(0UL).Max();
            ulong minEnvironmentTemp = local.Select(r => r.RawSize).DefaultIfEmpty(0UL).Max();

            return new InstallationSpaceRequirements(cacheSpace, environmentSpace, userTemp, minEnvironmentTemp, environmentSpace);
        }

        /// <summary>
        /// True when every release the sequence installs is already in the cache, so no download (and
        /// no sign-in) is needed.
        /// </summary>
        public bool IsInstallationInCache()
        {
            string cache = _cacheManager.CacheLocation;
            // All returns true for an empty set, so a sequence made only of removals counts as
            // fully cached.
            return InstallationSequence.Where(r => !IsRemoval(r)).All(r => r.Downloaded || r.IsPackageInCache(cache));
        }

        /// <summary>
        /// True when one of the release's install dependencies is satisfied: an accepted release is
        /// installed (in the environment or globally) or is installed by this sequence.
        /// </summary>
        private bool IsDependencySatisfied(IDependency dependency, ICollection<IRelease> installations)
        {
            // The refs of one dependency are alternatives, and any one of them satisfies it. It
            // counts as satisfied if a release with that id appears in this run's installations
            // list, without regard to how that release ends.
            foreach (var id in dependency.PackageRefs)
            {
                if (installations.Any(r => r.Id == id))
                {
                    return true;
                }

                // The global check applies only when the id resolves in the context to a global
                // release. Otherwise only the current environment's installed ids count.
                bool isGlobal = _context.Releases.TryGetById(id, out IRelease dependencyRelease) && dependencyRelease.IsGlobal;
                if ((isGlobal && _recorder.IsInstalledAnywhere(id, true))
                    || (_environment != null && _environment.InstalledPackageIds.Contains(id)))
                {
                    return true;
                }
            }

            return false;
        }

        public Task RunPreInstallationTasks(CancellationToken cancellationToken)
        {
            // The token is also passed to Task.Run, so a token cancelled before the task starts
            // cancels the task without running its body.
            return Task.Run(() =>
            {
                var sequence = InstallationSequence;
                foreach (var release in sequence)
                {
                    // Statuses are reset first so that leftovers from an earlier run do not make
                    // later phases skip releases.
                    release.Status = ReleaseInstallationStatus.Waiting;
                    release.StatusMessage = null;
                }

                cancellationToken.ThrowIfCancellationRequested();

                // Local releases need an environment. NDI components and global releases can run
                // without one.
                if (sequence.Any(r => !r.IsGlobal && !(r.Family != null && r.Family.IsNDIComponent())) && _environment == null)
                {
                    throw new InstallationEngineException(Localization.InstallerModel_InvalidRootOrEnvName);
                }

                // Removals are excluded, and an over-long path ends the run with an exception.
                CheckMaxPathOverflowInInstallationList().ThrowIfFailure();

                if (RequireDependencyValidation)
                {
                    var installations = sequence.Where(r => !IsRemoval(r)).ToList();
                    foreach (var release in installations)
                    {
                        // Dependencies with null or empty refs are ignored rather than treated as
                        // missing.
                        var missing = (release.Dependencies ?? new List<IDependency>())
                            .Where(d => d.PackageRefs != null && d.PackageRefs.Any() && !IsDependencySatisfied(d, installations))
                            .ToList();
                        if (missing.Any())
                        {
                            Logger.Instance.Log(string.Format(Localization.DomainModel_DependencyError, release.Name), ErrorLevel.Warning);
                            // Cancels the release together with its dependents, then sets the
                            // release's own message, since CancelDependentPackagesToInstall leaves
                            // the named release's message untouched.
                            CancelDependentPackagesToInstall(release);
                            release.StatusMessage = string.Format(Localization.DomainModel_DependencyError, release.Name);
                        }
                    }
                }
            }, cancellationToken);
        }

        #endregion

        #region Download

        private IInstaller GetInstaller(IRelease release)
        {
            // Throws for a release with no compatible installer. The installer is configured on
            // every call, so the current settings and environment always apply.
            var installer = _installerFactory.CreateCompatibleInstance(release);
            if (installer == null)
            {
                throw new InstallerException(string.Format(Localization.Installer_InvalidZarf, release?.Name));
            }

            installer.SourcePath = _cacheManager.CacheLocation;
            installer.DisableLongTermCaching = DisableLongTermCaching;
            if (_environment != null)
            {
                installer.EnvironmentFullPath = _environment.GetInstallationPath();
                installer.EnvironmentInfo = _environment;
            }
            else
            {
                // Without an environment the installer gets an InstallRoot instead of an
                // environment path and environment info.
                installer.InstallRoot = Utils.NDIEntryAssemblyLocation;
            }

            return installer;
        }

        /// <summary>
        /// A missing server, the disconnected placeholder or Offline mode all rule out downloads.
        /// </summary>
        private bool CanDownload => Server != null && Server != ServerInfo.Disconnected && Server.Mode != AuthenticationMode.Offline;

        private Uri GetPieceUri(IFile piece)
        {
            // Absolute piece URLs are used as they are. Relative ones are resolved against the
            // context's BaseUrl by Uri rules, so a base without a trailing slash loses its last
            // segment.
            if (Uri.TryCreate(piece.Url, UriKind.Absolute, out Uri absolute))
            {
                return absolute;
            }

            return new Uri(new Uri(_context.BaseUrl), piece.Url);
        }

        /// <summary>
        /// A piece is in the cache when the file is there with the right size (and the right SHA-1
        /// when the manifest gives one).
        /// </summary>
        private static bool IsPieceValid(string file, IFile piece, bool checkHash)
        {
            var info = new FileInfo(file);
            // Size is checked first, which is cheap. The SHA-1 is computed only when checkHash is
            // set and the manifest gives a hash, and it is compared case-insensitively.
            if (!info.Exists || info.Length != piece.Length)
            {
                return false;
            }

            return !checkHash || string.IsNullOrEmpty(piece.SHA1)
                   || string.Equals(Cyletec.Mugen.FileInfoExtensions.ComputeSHA1(info), piece.SHA1, StringComparison.OrdinalIgnoreCase);
        }

        private async Task DownloadReleaseAsync(IRelease release, SemaphoreSlim limiter, CancellationToken cancellationToken)
        {
            string cache = _cacheManager.CacheLocation;
            // A release whose package is already cached is marked downloaded without taking a
            // limiter slot, and its status is left unchanged.
            if (release.IsPackageInCache(cache))
            {
                release.Downloaded = true;
                return;
            }

            // Fails before waiting on the limiter, and cancels the releases that depend on this
            // one.
            if (!CanDownload)
            {
                release.Status = ReleaseInstallationStatus.DownloadFailed;
                release.StatusMessage = Localization.InstallerModel_DownloaderCancelledAuthRequired;
                CancelDependentPackagesToInstall(release);
                return;
            }

            // Cancellation while waiting throws before the try, so no slot that was never taken
            // gets released.
            await limiter.WaitAsync(cancellationToken);
            try
            {
                release.Status = ReleaseInstallationStatus.Downloading;
                await RunReleaseStepAsync(release, async () =>
                {
                    FileSystemUtils.SafeDirectoryCreate(cache);
                    foreach (var piece in release.Pieces)
                    {
                        string destination = Path.Combine(cache, piece.FileName);
                        // Pieces already present with the right size are kept without hashing.
                        // Only freshly downloaded pieces are hash-checked.
                        if (IsPieceValid(destination, piece, false))
                        {
                            continue;
                        }

                        // Deletes a wrong-sized leftover so the download starts from an empty
                        // file.
                        FileSystemUtils.SafeFileDelete(destination);
                        await Server.DownloadFileAsync(GetPieceUri(piece), destination, cancellationToken, (IProgress<DownloadProgress>)release);
                        FilesDownloaded.Add(destination);

                        // After the download both size and hash must match. Otherwise the file is
                        // removed, and the exception below lets RunReleaseStepAsync mark
                        // DownloadFailed and cancel the dependents.
                        if (!IsPieceValid(destination, piece, true))
                        {
                            FileSystemUtils.SafeFileDelete(destination);
                            throw new InstallationEngineException(Localization.Cmdline_PackageDownloadFail + ": " + piece.FileName);
                        }
                    }

                    release.Downloaded = true;
                }, ReleaseInstallationStatus.DownloadFailed);
            }
            finally
            {
                limiter.Release();
            }
        }

        /// <summary>
        /// Downloads the pieces of the releases to install that are not in the cache yet (at most
        /// ConcurrentDownloads releases at a time). Without a server that can serve them (Offline,
        /// disconnected) a release missing from the cache fails its download.
        /// </summary>
        public async Task DownloadUserSelectedReleasesAsync(CancellationToken cancellationToken = default)
        {
            // Skips releases that validation or an earlier phase already failed or cancelled.
            var releases = InstallationSequence.Where(r => !IsRemoval(r) && !IsFailedOrCancelled(r)).ToList();
            // Math.Max keeps a setting of 0 from creating a semaphore with no slots.
            using (var limiter = new SemaphoreSlim((int)Math.Max(1u, ConcurrentDownloads)))
            {
                // Every release starts at once. The semaphore caps how many transfer at the same
                // time, and cached releases return without waiting.
                await Task.WhenAll(releases.Select(r => DownloadReleaseAsync(r, limiter, cancellationToken)));
            }
        }

        #endregion

        #region Pre-checks, install, post-install

        public async Task RunReleasePrechecksAsync(CancellationToken cancellationToken = default)
        {
            // The list is built once, but Where is checked lazily as each release is reached. A
            // release cancelled by an earlier precheck failure in this same loop is therefore
            // skipped.
            foreach (var release in InstallationSequence.Where(r => !IsFailedOrCancelled(r)))
            {
                cancellationToken.ThrowIfCancellationRequested();
                release.Status = ReleaseInstallationStatus.Precheck;
                await RunReleaseStepAsync(release, async () =>
                {
                    if (IsRemoval(release))
                    {
                        await GetInstaller(release).PreUninstallAsync(release, cancellationToken);
                    }
                    else
                    {
                        // A different non-Zarf release still installed in the family is
                        // pre-checked for uninstall, because InstallReleaseAsync uninstalls it
                        // before installing the new one.
                        var previous = release.Family?.ReleaseInstalled;
                        if (previous != null && previous.Id != release.Id && previous.PackagingFormat != PackagingFormat.Zarf)
                        {
                            await GetInstaller(previous).PreUninstallAsync(previous, cancellationToken);
                        }

                        await GetInstaller(release).PreInstallAsync(release, cancellationToken);
                    }

                    release.Status = ReleaseInstallationStatus.Prechecked;
                }, ReleaseInstallationStatus.PrecheckFailed);
            }
        }

        public async Task RunReleasePostInstallAsync(CancellationToken cancellationToken = default)
        {
            // Only releases that reached Installed in the main loop run here. Uninstalls and
            // rollbacks already end as Completed.
            foreach (var release in InstallationSequence.Where(r => r.Status == ReleaseInstallationStatus.Installed))
            {
                cancellationToken.ThrowIfCancellationRequested();
                release.Status = ReleaseInstallationStatus.PostInstall;
                await RunReleaseStepAsync(release, async () =>
                {
                    await GetInstaller(release).PostInstallAsync(release, cancellationToken);
                    release.Status = ReleaseInstallationStatus.Completed;
                }, ReleaseInstallationStatus.PostInstallionFailed, cancelDependents: false);
            }
        }

        /// <summary>
        /// One step of a release: when it is cancelled the release is Cancelled and the run ends;
        /// any other failure is logged and leaves the release with <paramref name="failed"/> and the
        /// error's message, and (unless <paramref name="cancelDependents"/> is false) cancels the
        /// releases to install that depend on it.
        /// </summary>
        private async Task RunReleaseStepAsync(IRelease release, Func<Task> step, ReleaseInstallationStatus failed, bool cancelDependents = true)
        {
            try
            {
                await step();
            }
            catch (OperationCanceledException)
            {
                // This also catches TaskCanceledException. The rethrow ends the whole run rather
                // than just this release.
                release.Status = ReleaseInstallationStatus.Cancelled;
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is absorbed here, so one release's failure does not stop the
                // loop that called this step.
                Logger.Instance.Log(ex, true);
                release.Status = failed;
                release.StatusMessage = ex.Message;
                if (cancelDependents)
                {
                    CancelDependentPackagesToInstall(release);
                }
            }
        }

        /// <summary>
        /// The environment as the recorder holds it (recording it first when it is new).
        /// </summary>
        private void EnsureEnvironmentRecorded()
        {
            // Does nothing without an environment or when the recorder already knows it.
            if (_environment == null || _recorder.Environments.ContainsKey(_environment.Id))
            {
                return;
            }

            // Creates the folder and records the environment. A failure throws out of RunAsync
            // before any release is touched.
            if (!CreateEnvironment(_environment))
            {
                throw new InstallationEngineException(Localization.Cmdline_Install_CreateEnvironmentFail + ": " + _environment.GetInstallationPath());
            }
        }

        private void RecordInstalled(IRelease release)
        {
            // Local releases go under the environment, and global ones under Guid.Empty. A local
            // release without an environment is recorded only when the recorder is the concrete
            // Recorder, and otherwise nothing is recorded.
            if (_environment != null && !release.IsGlobal)
            {
                _recorder.RecordPackage(release, _environment.Id);
            }
            else if (release.IsGlobal)
            {
                _recorder.RecordPackage(release, Guid.Empty);
            }
            else if (_recorder is Recorder recorder)
            {
                // An NDI component outside any environment.
                recorder.RecordPackage(release);
                recorder.Save();
            }
        }

        private void RecordRemoved(IRelease release)
        {
            // Global releases, and any release removed without an environment, are killed
            // everywhere rather than removed from one environment.
            if (_environment != null && !release.IsGlobal)
            {
                _recorder.RemovePackage(release.Id, _environment.Id);
            }
            else
            {
                _recorder.KillPackage(release.Id);
            }
        }

        /// <summary>
        /// The recorded releases of the release's family in the environment, latest first.
        /// </summary>
        private IList<IRelease> GetInstalledReleasesOfFamily(IRelease release)
        {
            // Global releases, or any release without an environment, uninstall only themselves.
            if (_environment == null || release.IsGlobal)
            {
                return new List<IRelease> { release };
            }

            // Takes the family's recorded ids that the context knows, reversed so the last listed
            // comes first. The release itself is put at the front if it is not among them.
            var releases = _environment.InstalledPackageIds
                .Where(id => _context.Releases.ContainsKey(id))
                .Select(id => _context.Releases[id])
                .Where(r => r.Family != null && release.Family != null && r.Family.Id == release.Family.Id)
                .Reverse()
                .ToList();
            if (!releases.Contains(release))
            {
                releases.Insert(0, release);
            }

            return releases;
        }

        private async Task InstallReleaseAsync(IRelease release, CancellationToken cancellationToken)
        {
            release.Status = ReleaseInstallationStatus.Installing;
            var installer = GetInstaller(release);

            // A non-Zarf reinstall uninstalls first. A Zarf reinstall goes straight to
            // InstallAsync.
            if (release.Action == InstallerAction.Reinstall && release.PackagingFormat != PackagingFormat.Zarf)
            {
                await installer.UninstallAsync(release, UninstallationMode.SinglePackage, cancellationToken);
            }

            var previous = release.Family?.ReleaseInstalled;
            if (previous != null && previous.Id != release.Id && previous.PackagingFormat != PackagingFormat.Zarf)
            {
                // Legacy releases keep no rollback history: the old one goes before the new one comes.
                await GetInstaller(previous).UninstallAsync(previous, UninstallationMode.SinglePackage, cancellationToken);
                RecordRemoved(previous);
            }

            // Cleanup runs before InstallAsync, and the record is written only once InstallAsync
            // returns.
            installer.PreInstallCleanup(release);
            await installer.InstallAsync(release, cancellationToken);
            RecordInstalled(release);
            release.Status = ReleaseInstallationStatus.Installed;
        }

        private async Task UninstallReleaseAsync(IRelease release, CancellationToken cancellationToken)
        {
            release.Status = ReleaseInstallationStatus.Uninstalling;
            // Uninstalls every recorded release of the family, latest first, then drops the whole
            // family group from the record.
            foreach (var installed in GetInstalledReleasesOfFamily(release))
            {
                await GetInstaller(installed).UninstallAsync(installed, UninstallationMode.SinglePackage, cancellationToken);
            }

            if (_environment != null && !release.IsGlobal)
            {
                // Relies on release.Family being set, since the group is removed by family id.
                _recorder.RemovePackageGroup(release.Family.Id, _environment.Id);
            }
            else
            {
                _recorder.KillPackageGroup(release.Family.Id);
            }

            release.Status = ReleaseInstallationStatus.Completed;
        }

        private async Task RollbackReleaseAsync(IRelease release, CancellationToken cancellationToken)
        {
            // Rollback removes only this release and its record. Other recorded releases of the
            // family stay.
            release.Status = ReleaseInstallationStatus.RollingBack;
            await GetInstaller(release).UninstallAsync(release, UninstallationMode.SinglePackage, cancellationToken);
            RecordRemoved(release);
            release.Status = ReleaseInstallationStatus.Completed;
        }

        /// <summary>
        /// Runs the selected sequence. Each release ends with its own status; a release that fails
        /// cancels the releases that depend on it and the run goes on with the others. Only
        /// cancellation and errors before any release is touched end the run with an exception.
        /// </summary>
        public async Task RunAsync(bool skipPreInstallationTasks = false, CancellationToken cancellationToken = default)
        {
            // Lets callers that already ran the pre-installation tasks avoid resetting statuses a
            // second time.
            if (!skipPreInstallationTasks)
            {
                await RunPreInstallationTasks(cancellationToken);
            }

            var sequence = InstallationSequence;
            // An empty sequence returns before any environment is recorded or any recovery file is
            // written.
            if (!sequence.Any())
            {
                return;
            }

            EnsureEnvironmentRecorded();

            InstallationSequenceSerializer recovery = null;
            // The recovery file needs an environment. If writing it fails, the error is logged and
            // the run continues without recovery marks.
            if (_environment != null)
            {
                recovery = new InstallationSequenceSerializer(_environment);
                try
                {
                    recovery.Serialize(sequence);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log(ex, true);
                    recovery = null;
                }
            }

            // Downloads and pre-checks run over the whole sequence first. Releases they fail are
            // skipped by the loop below.
            await DownloadUserSelectedReleasesAsync(cancellationToken);
            await RunReleasePrechecksAsync(cancellationToken);

            foreach (var release in sequence)
            {
                // Cancellation is checked between releases. Inside a step, RunReleaseStepAsync
                // marks the release Cancelled and rethrows.
                cancellationToken.ThrowIfCancellationRequested();
                if (IsFailedOrCancelled(release))
                {
                    continue;
                }

                await RunReleaseStepAsync(release, async () =>
                {
                    switch (release.Action)
                    {
                        case InstallerAction.Uninstall:
                            await UninstallReleaseAsync(release, cancellationToken);
                            break;
                        case InstallerAction.Rollback:
                            await RollbackReleaseAsync(release, cancellationToken);
                            break;
                        default:
                            await InstallReleaseAsync(release, cancellationToken);
                            break;
                    }

                    try
                    {
                        // Each release is marked in the recovery file only after its step
                        // succeeds. A marking error is logged and does not fail the release.
                        recovery?.MarkComplete(release);
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Log(ex, true);
                    }
                }, IsRemoval(release) ? ReleaseInstallationStatus.UninstallFailed : ReleaseInstallationStatus.InstallationFailed);
            }

            await RunReleasePostInstallAsync(cancellationToken);

            // The index is saved from the recorder's copy of the environment, which holds this
            // run's records.
            if (_environment != null && _recorder.Environments.ContainsKey(_environment.Id))
            {
                try
                {
                    _recorder.SaveEnvironmentIndex(_recorder.Environments[_environment.Id]);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log(ex, true);
                }
            }

            // Messages are shown only for Completed releases: post-install successes, uninstalls
            // and rollbacks.
            var done = sequence.Where(r => r.Status == ReleaseInstallationStatus.Completed).ToList();
            await DisplayPostInstallMessagesAsync(done, GetInstaller, _messageDispatcher);

            // The export runs only when every release in the sequence reached Completed, and it
            // runs without a progress reporter.
            if (ExportEnvironmentConfiguration != null && _environment != null && sequence.All(r => r.Status == ReleaseInstallationStatus.Completed))
            {
                await ExportEnvironmentAsync(ExportEnvironmentConfiguration, null, cancellationToken);
            }
        }

        /// <summary>
        /// Shows, per release, the texts its installer gives for after the step (post-install or
        /// post-removal instructions).
        /// </summary>
        public static async Task DisplayPostInstallMessagesAsync(IEnumerable<IRelease> releases, Func<IRelease, IInstaller> getInstaller, IMessageDispatcher messageDispatcher)
        {
            // Any null argument means nothing is shown and no exception is thrown.
            if (releases == null || getInstaller == null || messageDispatcher == null)
            {
                return;
            }

            foreach (var release in releases.ToList())
            {
                List<string> messages;
                try
                {
                    // An installer error for one release is logged, and that release is skipped
                    // while the others continue.
                    messages = await getInstaller(release).GetPostInstallReleaseInstructionsAsync(release);
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log(ex, true);
                    continue;
                }

                // Blank lines are dropped, and a dialog appears only when at least one non-blank
                // line remains.
                if (messages != null && messages.Any(m => !string.IsNullOrWhiteSpace(m)))
                {
                    await messageDispatcher.Show(release.Name, string.Join(Environment.NewLine, messages.Where(m => !string.IsNullOrWhiteSpace(m))), PopupButtons.OK, PopupIcon.Info);
                }
            }
        }

        public async Task<List<string>> FindUserModifiedFilesAsync(IRelease release)
        {
            if (release == null)
            {
                return new List<string>();
            }

            return await GetInstaller(release).SearchUserModifiedFilesAsync(release);
        }

        #endregion

        #region Single package

        public Task InstallOneZarfAsync(string zarfLocation, string folderLocation)
        {
            return InstallOneZarfAsync(zarfLocation, folderLocation, null, null);
        }

        /// <summary>
        /// Installs one local .zarf into the folder, outside any environment and without recording
        /// or tracking: the package's prerequisite, install and post-install commands run with the
        /// folder as environment root.
        /// </summary>
        public async Task InstallOneZarfAsync(string zarfLocation, string folderLocation, IProgress<string> progressMessage, IProgress<int> progressPercent)
        {
            // Null or empty paths throw ArgumentNullException. A missing file throws
            // FileNotFoundException.
            if (string.IsNullOrEmpty(zarfLocation))
            {
                throw new ArgumentNullException(nameof(zarfLocation));
            }

            if (string.IsNullOrEmpty(folderLocation))
            {
                throw new ArgumentNullException(nameof(folderLocation));
            }

            var zarfFile = new FileInfo(Path.GetFullPath(zarfLocation));
            if (!zarfFile.Exists)
            {
                throw new FileNotFoundException(string.Format(Localization.Installer_InvalidZarf, zarfLocation), zarfLocation);
            }

            string folder = Path.GetFullPath(folderLocation);
            progressMessage?.Report(zarfFile.FullName);
            progressPercent?.Report(0);

            var zarf = await Task.Run(() =>
            {
                try
                {
                    // Uses the first zarf of the loaded series. A load failure becomes an
                    // InstallerException listing every error message the loader produced.
                    return Series1Zarf.Load(zarfFile.FullName, null).Zarfs.First();
                }
                catch (Cyletec.Zarf.v1.ZarfExceptionEx ex)
                {
                    throw new InstallerException(string.Format(Localization.Installer_InvalidZarf, zarfFile.FullName) + Environment.NewLine +
                                                 string.Join(Environment.NewLine, ex.ErrorTree.ErrorMessages), ex);
                }
            });

            // The hash feeds both the release id and the single piece, so the id is derived from
            // the file's SHA-1.
            string sha1 = Cyletec.Mugen.FileInfoExtensions.ComputeSHA1(zarfFile);
            var about = zarf.NdiMetadataJson?.About;
            var release = new Release
            {
                Id = Utils.GenerateGuidFromSha1(sha1),
                Name = about?.Release?.Name != null && about.Release.Name.Any()
                    ? Cyletec.Zarf.v1.DualTextExtensions.GetTextForCurrentUILanguageOrFirst(about.Release.Name)
                    : Path.GetFileNameWithoutExtension(zarfFile.Name),
                Version = about?.Release?.Version,
                InstallDirectory = zarf.NdiInstructionsJson?.InstallDirectory,
                PackagingFormat = PackagingFormat.Zarf,
                Pieces = new List<IFile> { new Piece(new Uri(zarfFile.FullName).AbsoluteUri, zarfFile.Name, zarfFile.Length, sha1) }
            };

            var installer = _installerFactory.CreateCompatibleInstance(release);
            // Disables tracking and long-term caching, and installs from the zarf's own folder
            // into the target folder.
            installer.DoNotTrack = true;
            installer.DisableLongTermCaching = true;
            installer.SourcePath = zarfFile.DirectoryName;
            installer.EnvironmentFullPath = folder;

            // The target folder is created after the installer is set up and before any step runs.
            if (!FileSystemUtils.SafeDirectoryCreate(folder))
            {
                throw new InstallerException(Localization.Installer_NoInstallRoot + ": " + folder);
            }

            progressPercent?.Report(10);
            // The steps get CancellationToken.None, so once started this install cannot be
            // cancelled. Progress is reported at 0, 10, 30, 80 and 100 percent.
            await installer.PreInstallAsync(release, CancellationToken.None);
            progressMessage?.Report(Localization.Cmdline_PackageInstalling + ": " + release.Name);
            progressPercent?.Report(30);
            await installer.InstallAsync(release, CancellationToken.None);
            progressPercent?.Report(80);
            // Read before the post-install step, which removes the extracted package.
            var instructions = await installer.GetPostInstallReleaseInstructionsAsync(release);
            await installer.PostInstallAsync(release, CancellationToken.None);
            progressPercent?.Report(100);

            // The post-install instructions come out through progressMessage, one report per text,
            // after the install completes.
            foreach (var text in instructions)
            {
                progressMessage?.Report(text);
            }
        }

        #endregion

        #region Recovery

        public bool IsRecoveryPossible()
        {
            // Checks only whether a recovery file exists for the current environment. It does not
            // check whether that file can be read.
            return _environment != null && new InstallationSequenceSerializer(_environment).Exists();
        }

        public InstallationRecoveryState TrySetRecovery(out string message)
        {
            message = string.Empty;
            // Cleared before every attempt, so any return other than PendingInstall leaves
            // recovery unset.
            _recoverySet = false;
            if (_environment == null)
            {
                message = Localization.InstallerModel_InvalidRootOrEnvName;
                return InstallationRecoveryState.NotAvailable;
            }

            var serializer = new InstallationSequenceSerializer(_environment);
            if (!serializer.Exists())
            {
                return InstallationRecoveryState.NotAvailable;
            }

            try
            {
                // An empty result means none of the saved releases could be resolved in this
                // context. That is reported as ManifestMiss with the serializer's message.
                var sequence = serializer.Deserialize(ActiveContext).ToList();
                if (!sequence.Any())
                {
                    message = serializer.LastErrorMessage;
                    return InstallationRecoveryState.ManifestMiss;
                }

                _recoverySet = true;
                // On success the message lists the pending release names, one per line.
                message = string.Join(Environment.NewLine, sequence.Select(r => r.Name));
                return InstallationRecoveryState.PendingInstall;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(ex, true);
                // Prefers the serializer's own error message and falls back to the exception's
                // message.
                message = serializer.LastErrorMessage;
                if (string.IsNullOrEmpty(message))
                {
                    message = ex.Message;
                }

                return InstallationRecoveryState.InternalError;
            }
        }

        public void PurgeRecovery()
        {
            _recoverySet = false;
            if (_environment != null)
            {
                // Deletes the current environment's recovery file. With no environment, only the
                // flag is cleared.
                new InstallationSequenceSerializer(_environment).Delete();
            }
        }

        public bool IsInstallationSetForRecovery()
        {
            return _recoverySet;
        }

        /// <summary>
        /// Selects every release installed in the environment for reinstallation (its folder being
        /// rebuilt).
        /// </summary>
        public void SetEnvironmentForReinstallation(IEnvironmentInfo environment)
        {
            // An invalid environment throws. The result of the folder creation is not checked.
            SetEnvironment(environment).ThrowIfFailure();
            FileSystemUtils.SafeDirectoryCreate(_environment.GetInstallationPath());

            // Marks each family of a local installed release once. A family that cannot reinstall
            // is left untouched, and an error on one family is logged while the others continue.
            foreach (var family in _environment.InstalledReleases.Where(r => r != null && r.Family != null && !r.IsGlobal).Select(r => r.Family).Distinct().ToList())
            {
                try
                {
                    if (family.CanReinstallInstalledPackage())
                    {
                        family.Action = InstallerAction.Reinstall;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log(ex, true);
                }
            }
        }

        #endregion

        #region Environment distribution (mega-zarf)

        /// <summary>
        /// Reads the metadata of a mega-zarf (its manifest parsed) without extracting its packages.
        /// </summary>
        public Task<FileEnvironmentImportConfiguration> LoadEnvironmentDistributionMetadataAsync(UserDefinedEnviromentImportConfiguration configuration, Cyletec.NDI.Utilities.IProgress<int, string> progress, CancellationToken token)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            return Task.Run(() =>
            {
                // The import reads packages relative to the current cache location.
                var importConfiguration = new FileEnvironmentImportConfiguration(configuration)
                {
                    CacheLocation = _cacheManager.CacheLocation
                };

                _installerFactory.CreateEnvironmentExportImportInstance().LoadEnvironmentMetadata(importConfiguration, progress);
                // Cancellation is checked only after the metadata has been read.
                token.ThrowIfCancellationRequested();

                // A mega-zarf without an embedded manifest cannot be imported, so the method
                // throws.
                if (string.IsNullOrEmpty(importConfiguration.SerializedManifest))
                {
                    throw new InstallationEngineException(Localization.InstallerModel_UnableToGetManifestFromMegaZarf);
                }

                importConfiguration.Manifest = _manifestParser.ParseFromString(importConfiguration.SerializedManifest);
                return importConfiguration;
            }, token);
        }

        /// <summary>
        /// A manifest holding only the given releases, with their families, platforms, categories
        /// and regions.
        /// </summary>
        private IManifest CreateManifestOf(IList<IRelease> releases)
        {
            // Copies the schema version, base URL and tag so relative piece URLs keep resolving as
            // they did.
            var manifest = new Manifest
            {
                SchemaVersion = _context.SchemaVersion,
                BaseUrl = _context.BaseUrl,
                Tag = _context.Tag
            };

            // Release ids are used to trim each cloned family's ReleaseRefs. A family with refs
            // r1, r2 and r3 exporting only r2 keeps just r2.
            var ids = new HashSet<Guid>(releases.Select(r => r.Id));
            foreach (var release in releases)
            {
                manifest.AddRelease(release.Clone());
            }

            foreach (var family in releases.Select(r => r.Family).Where(f => f != null).Distinct())
            {
                var clone = family.Clone();
                foreach (var id in clone.ReleaseRefs.Where(id => !ids.Contains(id)).ToList())
                {
                    clone.ReleaseRefs.Remove(id);
                }

                manifest.AddFamily(clone);
            }

            foreach (var platform in releases.SelectMany(r => r.Platforms).Distinct())
            {
                manifest.AddPlatform(platform.Clone());
            }

            // Every category is copied, and every region of the concrete Region type, whatever the
            // exported releases use.
            foreach (var category in _context.Categories)
            {
                manifest.AddCategory(category.Clone());
            }

            foreach (var region in _context.Regions.OfType<Region>())
            {
                manifest.AddRegion(region.Clone());
            }

            // Initialize runs after everything is added, once the manifest holds all its parts.
            manifest.Initialize();
            return manifest;
        }

        /// <summary>
        /// Exports the environment (the configuration's, else the current one) as a mega-zarf: its
        /// installed releases in installation order, their packages from the cache and a manifest
        /// of just those releases.
        /// </summary>
        public Task<FileEnvironmentExportConfiguration> ExportEnvironmentAsync(UserDefinedEnvironmentExportConfiguration configuration, Cyletec.NDI.Utilities.IProgress<int, string> progress, CancellationToken token)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            return Task.Run(() =>
            {
                // The configuration's environment wins. Without one, the current environment is
                // used, and with neither the export throws.
                var environment = configuration.EnvironmentInformation ?? _environment;
                if (environment == null)
                {
                    throw new InstallationEngineException(Localization.InstallerModel_InvalidRootOrEnvName);
                }

                // Makes sure the context holds the environment, adding a clone if needed, so the
                // export configuration refers to the context's entry.
                if (!_context.Environments.ContainsKey(environment.Id))
                {
                    _context.AddEnvironment(environment.Clone(null));
                }

                var contextEnvironment = _context.Environments[environment.Id];
                var exportConfiguration = new FileEnvironmentExportConfiguration(configuration)
                {
                    EnvironmentInformation = contextEnvironment
                };

                // An export configuration without a cache location reads packages from the
                // engine's cache.
                if (string.IsNullOrEmpty(exportConfiguration.CacheLocation))
                {
                    exportConfiguration.CacheLocation = _cacheManager.CacheLocation;
                }

                // The recorder holds what is installed now (an install run just before the export
                // records there, not in this context's copy of the environment).
                var installed = _recorder.Environments.ContainsKey(environment.Id)
                    ? _recorder.Environments[environment.Id].InstalledPackageIds.Select(id => _context.Releases.TryGetById(id, out IRelease r) ? r : null).GroupBy(r => r?.Family).Select(f => f.Last())
                    : contextEnvironment.InstalledReleases;
                // Recorder ids unknown to the context become null and are filtered out here.
                // Grouping by family keeps the last listed release of each family, and the
                // survivors are put in installation order.
                var releases = OrderReleasesForInstallation(installed.Where(r => r != null).ToList());
                exportConfiguration.Manifest = CreateManifestOf(releases);
                exportConfiguration.SerializedManifest = _manifestParser.Serialize(exportConfiguration.Manifest);
                // Lists the cache file name of every piece of every exported release, for the
                // exporter to pack.
                exportConfiguration.ReleaseFilenames = releases.SelectMany(r => r.Pieces).Select(p => p.FileName).ToList();
                // The last cancellation point comes before the archive is written. The export
                // itself runs without the token.
                token.ThrowIfCancellationRequested();

                _installerFactory.CreateEnvironmentExportImportInstance().ExportEnvironment(exportConfiguration, progress);
                return exportConfiguration;
            }, token);
        }

        #endregion
    }
}
