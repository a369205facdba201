/*
 * Loads the installer manifest and keeps it current. The manifest comes either from a download of
 * the server's "Manifest" URL or, when that URL contains the cache-override marker, from
 * manifest.xml in the cache folder, which is generated first if absent. Parsing runs on a worker
 * thread, the result is stored behind a lock, and ManifestChangedEvent is published. A background
 * loop, started once, wakes every hour, compares the stored manifest's tag with a tag-only
 * download and reloads on mismatch. Dispose signals that loop to end and clears the manifest.
 * Whether the app or its self-update components need updating is derived from the current
 * manifest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cyletec.NDI.Installer;
using Cyletec.NDI.Common;
using System.IO;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Connectivity;
using Cyletec.NDI.Utilities;
using System.Threading.Tasks;
using Cyletec.NDI.Installer.Events;
using Prism.Events;

namespace Cyletec.Mugen
{
	/// <summary>
	/// A mugen-level manifest service class.
	/// </summary>
	public class ManifestService : IManifestService, IDisposable
	{
        /// <summary>
        /// Key passed to Server.TryGetUrl by both the full download and the hourly tag check.
        /// </summary>
        private static readonly string ManifestUrlConfigName = "Manifest";
        /// <summary>
        /// Timeout in milliseconds for each wait of the check loop: 3600000 ms is one hour.
        /// </summary>
        private static readonly int ManifestCheckInterval = 3600000;

        /// <summary>
        /// Non-null while the check loop runs; it serves both as the "already running" marker and
        /// as the stop signal that Dispose sets.
        /// </summary>
        private AutoResetEvent _manifestCheckEvent;
        private IManifest _manifest;
        private IManifestParser _manifestParser;
        private IRecorder _recorder;
        /// <summary>
        /// Guards only the _manifest reference, which is read and written through the Manifest
        /// property.
        /// </summary>
        private readonly object ManifestLock = new object();
        private object globalLock = new object();
        /// <summary>
        /// Filled on the first read that finds a manifest and kept afterwards, even when Manifest
        /// is later replaced or cleared.
        /// </summary>
        private IList<IFamily> _requiredAppComponenets;
        private readonly IInstallerState _installerState;
        private readonly IEventAggregator _eventAggregator;
        private readonly IRecorderService _recorderService;
        private readonly IApplicationContext _applicationState;
        private string _cachePath;

        /// <summary>
        /// Initializes a new <see cref="ManifestService"/> instance.
        /// </summary>
        /// <param name="server">An <see cref="IServerInfo"/> object representing the server which to use to download the manifest.</param>
        /// <param name="recorder">An <see cref="IRecorder"/> object representing the recorder instance in use.</param>
        /// <param name="cacheManager">An <see cref="ICacheManager"/> object representing the cache in use.</param>
        /// <param name="manifestParser">An <see cref="IManifestParser"/> object representing the manifest parser to use.</param>
        /// <param name="installerState">An <see cref="InstallerState"/> object representing the installer state.</param>
        /// <param name="eventAggregator">An <see cref="IEventAggregator"/> object.</param>
		public ManifestService(IServerInfo server, IRecorder recorder, ICacheManager cacheManager, IManifestParser manifestParser, IInstallerState installerState, IEventAggregator eventAggregator, IRecorderService recorderService, IApplicationContext applicationState)
		{
			// Only these four arguments are validated; the remaining dependencies are stored as
			// given.
			Argument.ValidateNotNull(() => server);
			Argument.ValidateNotNull(() => recorder);
			Argument.ValidateNotNull(() => cacheManager);
			Argument.ValidateNotNull(() => manifestParser);

			Server = server;
			_recorder = recorder;
            // The cache path is captured once and used for manifest.xml, the generated manifest
            // and the temporary tag files.
            _cachePath = cacheManager.CacheLocation;
            _manifestParser = manifestParser;
            _installerState = installerState;
            _eventAggregator = eventAggregator;
            _recorderService = recorderService;
            _applicationState = applicationState;
        }

        /// <summary>
        /// Every get and set takes ManifestLock, so the parse task, the check loop and callers can
        /// swap or read the reference concurrently; the lock does not cover the manifest's
        /// contents.
        /// </summary>
        public IManifest Manifest { get { lock(ManifestLock) { return _manifest; } } private set { lock (ManifestLock) { _manifest = value; } } }
        public IServerInfo Server { get; private set; }
        /// <summary>
        /// False while no manifest is loaded.
        /// </summary>
        public bool IsAppUpdateRequired { get { return (Manifest != null && Manifest.ClientUpdateRequired); } }
        /// <summary>
        /// While Manifest is null this returns a fresh empty list without caching it, so a manifest
        /// loaded later is still picked up.
        /// </summary>
        private IList<IFamily> RequiredAppComponents { get { if(_requiredAppComponenets == null ) { if (Manifest == null) { return new List<IFamily>(); } _requiredAppComponenets = Manifest.Families.Where(f => f.HasAttribute(FamilyAttributes.SelfUpdate)).ToList(); } return _requiredAppComponenets; } }
        /// <summary>
        /// True when at least one self-update family's latest release is not installed and, in
        /// Certified mode, is already cached.
        /// </summary>
        public bool IsAppComponentUpdateRequired { get { return GetRequiredComponentsToUpdate().Any(); } }

        public async Task GetManifestRemotelyAsync(CancellationToken cancellationToken = default)
        {
            // This check sits outside the try, so an already-cancelled token surfaces as
            // OperationCanceledException; cancellations inside the try are caught below and
            // rethrown as the error messages.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {

                Uri manifestUri = null;
                // A missing URL raises MugenException, which the catch below logs and replaces
                // with a general or internal error.
                if (!Server.TryGetUrl(ManifestUrlConfigName, out manifestUri))
                {
                    throw new MugenException(Localization.InstallerModel_UnableToFindManifestUrlInServerInfo);
                }

                // Downlowd manifest file.
                string manifestFileName;
                // The override is detected by a case-insensitive substring match on the whole URL
                // text.
                if (manifestUri.ToString().ToLowerInvariant().Contains(ConfigurationHelpers.NDI_MANIFEST_IN_CACHE_OVERRIDE))
                {
                    // Manifest was overriden in settings, so we must attempt to read it directly from cache.
                    manifestFileName = Path.Combine(_cachePath, "manifest.xml");
                    // An existing cached manifest.xml is parsed as is, without being regenerated.
                    if (!File.Exists(manifestFileName))
                    {
                        // That was a somewhat care free approach because theoretically it would be acceptable for the file to not exist.
                        // But at the time of implementing it was deemed good to throw for it and let the user know how to fix it.
                        await Task.Run(() => TryCreateManifestFromCache().ThrowIfFailure());
                    }
                }
                else
                {
                    manifestFileName = Utils.NDIManifestFilePath;
                    cancellationToken.ThrowIfCancellationRequested();
                    await Server.DownloadFileAsync(manifestUri, manifestFileName, cancellationToken);
                }

                cancellationToken.ThrowIfCancellationRequested();

                await ParseManifestAsync(manifestFileName, cancellationToken);

                // Reached only after parsing has set Manifest, so subscribers receive the new
                // manifest.
                _eventAggregator.GetEvent<ManifestChangedEvent>().Publish(Manifest);
            }
            catch (Exception ex)
            {
                // Every failure is logged before being rethrown with one of three messages.
                Logger.Instance.Log(ex, sentry: true);

                // Exact type comparison, so subclasses of AccessException fall through to the
                // other branches.
                if (ex.GetType() == typeof(AccessException))
                {
                    throw new MugenException(string.Format(Localization.InstallerModel_ManifestAccessError, Logger.Instance.LogFilePath));
                }
                else if (_applicationState.IsInternal)
                {
                    // In case of an internal build, let's open the full exception information.
                    throw new Exception(string.Format(Localization.InstallerModel_ManifestInternalError + "\r\n\r\n{1}", Logger.Instance.LogFilePath, ex.Message));
                }
                else
                {
                    // Non-internal builds only point the user to the log file; the internal branch
                    // above also appends the original exception message.
                    throw new MugenException(string.Format(Localization.InstallerModel_ManifestGeneralError, Logger.Instance.LogFilePath));
                }
            }
        }

        public Task ParseManifestAsync(string manifestFileName, CancellationToken cancellationToken)
        {
            // Cancellation is checked only after parsing and the recorder update, so a cancelled
            // call may still have updated recorder packages but leaves Manifest unchanged.
            return Task.Run(() =>
            {
                IManifest manifest = _manifestParser.ParseFromFile(manifestFileName);
                // Recorder packages are refreshed only when the manifest does not demand a client
                // update.
                if (!manifest.ClientUpdateRequired)
                {
                    _recorder.UpdateRecorderPackages(manifest);
                }

                cancellationToken.ThrowIfCancellationRequested();

                Manifest = manifest;
            });
        }

        private RequestResult TryCreateManifestFromCache()
        {
            // Starts as an error with empty detail and stays so when neither permission holds or
            // when a non-MugenException is thrown and swallowed.
            RequestResult result = new RequestResult(string.Format(Localization.InstallerModel_FailedGetLocalManifest, string.Empty), RequestResult.Result.Error);

            try
            {
                // Generation requires either the "AllPermissionsGranted" setting or the ForceDiag
                // telemetry permission.
                if ((_applicationState.Settings != null && _applicationState.Settings.GetSettingValue("AllPermissionsGranted", false))
                    || Telemetry.IsPermissionGranted(ClientPermissionFlags.ForceDiag))
                {
                    string manifestPath = Path.Combine(_cachePath, "manifest.xml");

                    // Get the locale folder name from the current Server locale.
                    string locale = string.Empty;
                    // A server locale that is a key of Locales is used directly, otherwise it is
                    // mapped through ISOToLiferayLocales; an unknown locale throws MugenException,
                    // which becomes an error result below.
                    if (Cyletec.Mugen.Manifest.Locales.ContainsKey(Server.Locale))
                    {
                        locale = Server.Locale;
                    }
                    else if (Cyletec.Mugen.Manifest.ISOToLiferayLocales.ContainsKey(Server.Locale))
                    {
                        locale = Cyletec.Mugen.Manifest.ISOToLiferayLocales[Server.Locale];
                    }
                    else
                    {
                        throw new MugenException(string.Format(Localization.InstallerViewModel_InvalidLocale, Server.Locale));
                    }

                    LocalManifestGenerator generator = new LocalManifestGenerator(_cachePath, locale);
                    string generatedManifest = generator.Generate();

                    // Overwrites any existing manifest.xml in the cache.
                    File.WriteAllText(manifestPath, generatedManifest);

                    result = new RequestResult(Localization.InstallerModel_GetManifestCompleted, RequestResult.Result.Success);
                }
            }
            catch (MugenException genEx)
            {
                result = new RequestResult(string.Format(Localization.InstallerModel_FailedGetLocalManifest, genEx.Message), RequestResult.Result.Error);
            }
            catch
            {
                // Anything else is irrelevant and can't do anything about so just move on.
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the server's tag matches the stored one; any exception yields
        /// false, which makes the check loop download the manifest again.
        /// </summary>
        public async Task<bool> IsManifestValidAsync()
        {
            try
            {
                if (Manifest == null)
                {
                    return false;
                }
                // Because an empty tag counts as valid, the check loop never reloads such a
                // manifest.
                if (string.IsNullOrEmpty(Manifest.Tag))
                {
                    //manifest tag is empty, probably loaded from a local file. We will not validate it.
                    return true;
                }

                Uri manifestUri = null;
                if (!Server.TryGetUrl(ManifestUrlConfigName, out manifestUri))
                {
                    return false;
                }

                // Builds a temporary name such as "manifestCheck_3f2a9c.xml" from the first six
                // characters of a new GUID.
                string guid = $"manifestCheck_{Guid.NewGuid().ToString().Replace(".", "").Substring(0, 6)}.xml";
                string tempManifestFullPath = Path.Combine(_cachePath, guid);
                // The tag-only variant is requested by appending "&tagOnly=true" to the manifest
                // URL text; no cancellation token is passed.
                await Server.DownloadFileAsync(
                    new Uri(manifestUri.ToString() + "&tagOnly=true"),
                    tempManifestFullPath);

                string tempManifestTag = string.Empty;
                bool tempManifestTagRead = FileSystemUtils.TryReadTextFile(tempManifestFullPath, out tempManifestTag, 3);
                if (tempManifestTagRead && !string.IsNullOrEmpty(tempManifestTag))
                {
                    // Tags are compared case-insensitively; the temporary file is deleted on both
                    // paths after the read.
                    bool equal = tempManifestTag.Equals(Manifest.Tag, StringComparison.InvariantCultureIgnoreCase);
                    FileSystemUtils.SafeFileDelete(tempManifestFullPath);
                    return equal;
                }
                else
                {
                    FileSystemUtils.SafeFileDelete(tempManifestFullPath);
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public void StartCheckingForManifestChanges()
        {
            // Command-line runs never start the background check.
            if (!_applicationState.IsCommandLine)
            {
                _ = CheckForManifestChangesAsync();
            }
        }

        /// <summary>
        /// Returns at once if a loop already exists. WaitOne returns false on each hourly timeout,
        /// which runs a check; Set from Dispose makes it return true and ends the loop.
        /// </summary>
        public Task CheckForManifestChangesAsync()
        {
            return Task.Run(async () =>
            {
                if (_manifestCheckEvent != null)
                {
                    return;
                }
                _manifestCheckEvent = new AutoResetEvent(false);
                while (!_manifestCheckEvent.WaitOne(ManifestCheckInterval))
                {
                    // Reloads when the tag differs or cannot be checked; errors from the reload
                    // are swallowed so the loop continues.
                    if (!await IsManifestValidAsync())
                    {
                        // A failed re-download is already logged; the loop keeps checking.
                        try
                        {
                            await GetManifestRemotelyAsync();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // The event is disposed and the field cleared so a later call can start a new
                // loop.
                _manifestCheckEvent.Dispose();
                _manifestCheckEvent = null;
                return;
            });
        }

        public void ClearManifest()
        {
            Manifest = null;
        }

        private IEnumerable<IRelease> GetRequiredComponentsToUpdate()
        {
            // This is a lazy query, so each Any or ToList below calls IsNDIComponentInstalled
            // again.
            var requiredComponentsToUpdate = RequiredAppComponents
                .Select(f => f.LatestRelease)
                .Where(r => !_recorderService.IsNDIComponentInstalled(r.Id));

            if (requiredComponentsToUpdate.Any())
            {
                // Example: uncached releases A2 and C3 with C3 not yet cached; Certified mode
                // returns only A2, while other modes return both.
                if (Server.Mode == AuthenticationMode.Certified)
                {
                    // Will only consider cached packages as valid when authenticating against the ND CDN.
                    IList<IRelease> notCachedReleases = _installerState.FindNonCachedPackages(requiredComponentsToUpdate.ToList());
                    return requiredComponentsToUpdate.Except(notCachedReleases).ToList();
                }

                return requiredComponentsToUpdate.ToList();
            }

            return Enumerable.Empty<IRelease>();
        }

        public void Dispose()
        {
            if (_manifestCheckEvent != null)
            {
                // Wakes the loop on its current wait so it exits; a check already in progress
                // finishes first.
                _manifestCheckEvent.Set();
            }
            ClearManifest();
        }
    }

    /// <summary>
    /// Has only a parameterless constructor and carries no message or data.
    /// </summary>
    public class AppUpdateRequiredException : Exception
    {
        public AppUpdateRequiredException() { }
    }
}
