/*
 * Runs an installer session from a local mega zarf file instead of a live server. The constructor
 * makes a child Unity container, registers this session in it and resolves the services it needs.
 * StartAsync must complete first: it takes the file path from the server Uri, imports the archive
 * on a worker thread to get the manifest, and connects only when some releases are neither bundled
 * nor cached. Manifest, CreateInstallerEngine and Get depend on that import and on the session
 * container, which End disposes.
 */
using Newtonsoft.Json.Linq;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Infrastructure;
using Cyletec.NDI.UI;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Resources;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using Unity.Resolution;

namespace Cyletec.Mugen
{
    public class MegaZarfSession : ISession
    {
        /// <summary>
        /// This session is registered before the services are resolved, so any of them that take an
        /// ISession receive this instance; only the session manager comes from the parent
        /// container.
        /// </summary>
        public MegaZarfSession( IUnityContainer parentContainer )
        {
            _parentContainer = parentContainer;
            _sessionContainer = _parentContainer.CreateChildContainer();

            _sessionContainer.RegisterInstance<ISession>( this );
            _cacheManager = _sessionContainer.Resolve<ICacheManager>();
            _cachePath = _cacheManager.CacheLocation;
            mg_manifestParser = _sessionContainer.Resolve<IManifestParser>();
            _installerState = _sessionContainer.Resolve<IInstallerState>();
            _viewModelFactory = _sessionContainer.Resolve<IViewModelFactory>();
            _recorder = _sessionContainer.Resolve<IRecorder>();
            _installerFactory = _sessionContainer.Resolve<IInstallerFactory>();
            _authentication = _sessionContainer.Resolve<IAuthenticationService>();
            _sessionManager = parentContainer.Resolve<ISessionManager>();
        }

        public async Task StartAsync( ServerConfiguration selectedServer, string userName, SecureString password )
        {
            // The server Uri carries the archive path, and the import reads _megaZarfPath, so it
            // must be set before that call.
            _megaZarfPath = selectedServer.Uri.OriginalString;

            // Import the mega zarf and find out if there are any binaries in it.
            ImportConfig = await ImportEnvironmentDistributionSoftwareAsync( null, CancellationToken.None );

            // With binaries in the archive nothing needs downloading, so the session stays
            // disconnected and no permission check runs.
            if (ImportConfig.BinariesIncluded)
            {
                Server = ServerInfo.Disconnected;
            }
            else
            {
                // Lists one "Family - Version" line for each release that the given manifest lacks
                // or marks recorder-only; an empty string means all are available, and two missing
                // releases give two lines.
                Func<IList<IRelease>, IMugenContext, string> createErrorListForUnavailablePackages = ( IList<IRelease> list, IMugenContext manifest ) =>
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (IRelease netzarfRelease in list)
                    {
                        IRelease matchedRelease = null;
                        if (!manifest.Releases.TryGetById( netzarfRelease.Id, out matchedRelease )
                            || matchedRelease == null || matchedRelease.RecorderOnly)
                        {
                            builder.Append( netzarfRelease.Family.Name ).Append( " - " ).Append( netzarfRelease.Version ).Append( Environment.NewLine );
                        }
                    }

                    return builder.ToString();
                };

                // Only releases the cache manager reports as uncached decide whether a server
                // connection is needed.
                IList<IRelease> nonCachedReleases =
                    _cacheManager.FindNonCachedPackages( Manifest.Releases.ToList() );

                bool connectedToServer = false;
                ISession session;

                if (nonCachedReleases.Any())
                {
                    // In the disconnected state authentication is attempted; otherwise the current
                    // connected session is reused.
                    if (_sessionManager.Current == _sessionManager.Disconnected)
                    {
                        session = await ConnectToServerAsync();
                        Server = session.Server;
                        // Connected only when authentication gave back something other than the
                        // disconnected session, compared by reference.
                        connectedToServer = !ReferenceEquals( session, _sessionManager.Disconnected );
                    }
                    else
                    {
                        session = _sessionManager.Current;
                        Server = _sessionManager.Current.Server;
                        connectedToServer = true;
                    }

                    // Matching here needs equal version, id and family, which is stricter than the
                    // id check in the error list, so a release can be missing here yet give an
                    // empty list, and then no exception is thrown.
                    if (connectedToServer && UpdateNetzarfReleaseDownloadUrls( nonCachedReleases, session.GetManifest().Releases.ToList() ).MissingReleases.Any())
                    {
                        string nonCachedReleasesString = createErrorListForUnavailablePackages( nonCachedReleases, session.GetManifest() );

                        if (!string.IsNullOrEmpty( nonCachedReleasesString ))
                        {
                            throw new MugenException(
                                string.Format( Localization.InstallerViewModel_NoPermissionsToDownloadNetzarfReleases,
                                    nonCachedReleasesString ) );
                        }
                    }
                }
                else
                {
                    // Everything is cached, so the disconnected session is enough; setting
                    // connectedToServer only keeps the authentication error below from firing.
                    session = _sessionManager.Disconnected;
                    Server = ServerInfo.Disconnected;
                    connectedToServer = true;
                }

                // Uncached releases cannot be fetched without a connection.
                if (!connectedToServer && nonCachedReleases.Any())
                {
                    throw new MugenException( Localization.InstallerViewModel_UnableToContinueWithoutAuth );
                }
                else
                {
                    // Also reached when nothing is uncached; the loop then sees zero releases and
                    // returns an empty string, so no exception follows.
                    string nonCachedReleasesString =
                        createErrorListForUnavailablePackages( nonCachedReleases, session.GetManifest() );

                    if (!string.IsNullOrEmpty( nonCachedReleasesString ))
                    {
                        throw new MugenException(
                            string.Format( Localization.InstallerViewModel_NoPermissionsToDownloadNetzarfReleases,
                                nonCachedReleasesString ) );
                    }
                }
            }

            // Services resolved later from the session container receive the server chosen above,
            // which is Disconnected when the archive holds binaries.
            _sessionContainer.RegisterInstance<IServerInfo>( Server );
        }

        public Task<FileEnvironmentImportConfiguration> ImportEnvironmentDistributionSoftwareAsync( IProgress<int, string> progress, CancellationToken token )
        {
            // The import runs on a thread-pool thread, and any failure surfaces when the returned
            // task is awaited.
            var task = Task.Run<FileEnvironmentImportConfiguration>( () =>
            {
                try
                {
                    UserDefinedEnviromentImportConfiguration userDefinedConfig = new UserDefinedEnviromentImportConfiguration();
                    userDefinedConfig.Filename = _megaZarfPath;

                    FileEnvironmentImportConfiguration config = new FileEnvironmentImportConfiguration( userDefinedConfig );
                    config.CacheLocation = _cachePath;
                    // Both outputs are cleared first, so the checks after ImportEnvironment pass
                    // only if the installer filled them in.
                    config.SerializedManifest = string.Empty;
                    config.ReleaseFilenames = null;

                    IInstaller installer = _installerFactory.CreateEnvironmentExportImportInstance();
                    mg_installer = installer;

                    installer.ImportEnvironment( config, progress );

                    string serializedManifest = config.SerializedManifest;
                    if (string.IsNullOrEmpty( serializedManifest ))
                    {
                        var exception = new InstallationEngineException( Localization.InstallerModel_UnableToGetManifestFromMegaZarf );
                        // The error text is reported at 100 before throwing, so a progress display
                        // ends on the reason; progress may be null.
                        progress?.Report( 100, exception.Message );

                        throw exception;
                    }

                    // Make sure the manifest contains sequence information.
                    if (config.ReleaseFilenames == null || config.ReleaseFilenames.Count == 0)
                    {
                        var exception = new InstallationEngineException( Localization.InstallerModel_UnableToGetInstallationSeqFromMegaZarf );
                        progress?.Report( 100, exception.Message );

                        throw exception;
                    }

                    // If the schema is not valid try to get an updated manifest to parse it.
                    IManifest manifest = null;
                    // An unsupported schema is converted by NDISchemaUpdater and parsed again; if
                    // that conversion fails, manifest stays null and the check below throws.
                    try
                    {
                        manifest = mg_manifestParser.ParseFromString( serializedManifest );
                    }
                    catch (SchemaNotSupportedException)
                    {
                        string convertedMFStr = string.Empty;
                        if (NDISchemaUpdater.TryManifestUpdate( serializedManifest, out convertedMFStr ))
                        {
                            manifest = mg_manifestParser.ParseFromString( convertedMFStr );
                        }
                    }

                    if (manifest == null)
                    {
                        var exception = new InstallationEngineException( Localization.InstallerModel_UnableToGetManifestFromMegaZarf );
                        progress?.Report( 100, exception.Message );

                        throw exception;
                    }

                    config.Manifest = manifest;

                    return config;
                }
                catch (Exception e)
                {
                    // Every failure, including those thrown above, is wrapped again; an inner
                    // message is appended on a new line, so outer "A" with inner "B" becomes "A",
                    // newline, "B".
                    string message = e.Message;

                    if (e.InnerException != null && !string.IsNullOrEmpty( e.InnerException.Message ))
                    {
                        message += $"{Environment.NewLine}{e.InnerException.Message}";
                    }

                    throw new InstallationEngineException( message, e );
                }
            } );

            return task;
        }

        /// <summary>
        /// StartAsync must have completed, because Manifest is null before that; the clone is
        /// passed to the engine's constructor parameter named "context", so the override applies
        /// only while that parameter keeps its name.
        /// </summary>
        public IInstallerEngine CreateInstallerEngine()
        {
            // Hand the installer engine a new instance of IManifest, because
            // some of the IInstallerEngine implementations mark certain packages as "used".
            // We want to start with a fresh copy of the IManifest instance on a NEXT
            // call to this method.
            IManifest installerEngineManifest = Manifest.Clone();

            // Create a new installer engine.
            IInstallerEngine installerEngine =
                _sessionContainer.Resolve<IInstallerEngine>(
                    new ParameterOverride( "context", installerEngineManifest ) );

            return installerEngine;
        }

        /// <summary>
        /// Each key names a constructor parameter of T and its value is injected there; with no
        /// pairs, T is resolved normally from the session container.
        /// </summary>
        public T Get<T>( params KeyValuePair<string, object>[] constructorOverrides )
        {
            var overrides = constructorOverrides.Select( kvp => new ParameterOverride( kvp.Key, kvp.Value ) ).ToArray();

            return _sessionContainer.Resolve<T>( overrides );
        }

        /// <summary>
        /// Only the child container is disposed; the parent container stays usable.
        /// </summary>
        public void End()
        {
            _sessionContainer.Dispose();
        }

        /// <summary>
        /// Returns the current session when authentication succeeds, else the disconnected session,
        /// which the caller recognises by reference.
        /// </summary>
        private async Task<ISession> ConnectToServerAsync()
        {
            if (await _authentication.EnsureAsync( false, false ))
                return _sessionManager.Current;
            else
                return _sessionManager.Disconnected;
        }

        /// <summary>
        /// Matches each uncached release to a server release that is not recorder-only and has the
        /// same version, id, family name and family id. Matched releases get the server's pieces
        /// and go to UpdatedReleases; the rest go to MissingReleases, and when the server list is
        /// null or empty, every uncached release is missing.
        /// </summary>
        private NetzarfReleaseUpdateResult UpdateNetzarfReleaseDownloadUrls( IList<IRelease> netzarfReleases, IList<IRelease> manifestReleases )
        {
            NetzarfReleaseUpdateResult result = new NetzarfReleaseUpdateResult();
            result.UpdatedReleases = new List<IRelease>();
            result.MissingReleases = new List<IRelease>();

            if (manifestReleases == null || !manifestReleases.Any())
            {
                result.MissingReleases.AddRange( netzarfReleases );
            }
            else if (netzarfReleases != null && netzarfReleases.Any())
            {
                foreach (var nonCachedRelease in netzarfReleases)
                {
                    IRelease matchedRelease =
                        (manifestReleases
                            .Where( r =>
                                !r.RecorderOnly &&
                                r.Version.Equals( nonCachedRelease.Version ) &&
                                r.Family != null && nonCachedRelease.Family != null &&
                                r.Family.Name.Equals( nonCachedRelease.Family.Name ) && 
                                r.Id.Equals( nonCachedRelease.Id ) &&
                                r.Family.Id.Equals( nonCachedRelease.Family.Id ) ) )
                            .FirstOrDefault();

                    if (matchedRelease == null)
                    {
                        result.MissingReleases.Add( nonCachedRelease );
                    }
                    else
                    {
                        // The caller's release object is changed in place: it gets a new list
                        // holding the same piece objects as the server release.
                        nonCachedRelease.Pieces = new List<IFile>();
                        matchedRelease.Pieces.ForEach( p => nonCachedRelease.Pieces.Add( p ) );
                        result.UpdatedReleases.Add( nonCachedRelease );
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Null until the import has finished and set ImportConfig.
        /// </summary>
        public IManifest Manifest
        {
            get
            {
                return ImportConfig?.Manifest;
            }
        }

        public IServerInfo Server { get; private set; }
        public FileEnvironmentImportConfiguration ImportConfig { get; private set; }

        /// <summary>
        /// Both are get-only and never assigned, so they are always false.
        /// </summary>
        public bool IsAppUpdateRequired { get; }
        public bool IsAppComponentUpdateRequired { get; }

        private readonly IUnityContainer _parentContainer;
        private readonly IUnityContainer _sessionContainer;
        private string _megaZarfPath;
        private readonly string _cachePath;
        private IInstaller mg_installer;
        private readonly IManifestParser mg_manifestParser;
        private readonly IInstallerState _installerState;
        private readonly ICacheManager _cacheManager;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IRecorder _recorder;
        private readonly IInstallerFactory _installerFactory;
        private readonly IAuthenticationService _authentication;
        private readonly ISessionManager _sessionManager;

        /// <summary>
        /// Both lists are created empty before UpdateNetzarfReleaseDownloadUrls fills them.
        /// </summary>
        private class NetzarfReleaseUpdateResult
        {
            public IList<IRelease> UpdatedReleases { get; set; }
            public IList<IRelease> MissingReleases { get; set; }
        }
    }
}
