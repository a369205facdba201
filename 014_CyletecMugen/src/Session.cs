/*
 * Represents a logged-in connection to a server. Each instance owns a Unity child container in
 * which it registers itself and, after login, its IServerInfo. StartAsync logs in according to the
 * server's authentication mode. It then resolves an IManifestService from that child container,
 * fetches the manifest and subscribes to change notifications, which clear a cached list of
 * required components. CreateInstallerEngine and End share one lock, so an engine is never
 * resolved while End is disposing the container; End also sets the static Current back to the
 * shared Disconnected placeholder.
 */
using System;
using Cyletec.NDI.Common;
using Microsoft.Practices.Unity;
using Cyletec.NDI.Installer;
using Cyletec.NDI.Utilities;
using System.Threading.Tasks;
using System.Security;
using System.Threading;
using System.Diagnostics.Contracts;
using Cyletec.NDI.Localization.Manifests;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.Mugen
{
    public class Session : ISession
    {
        /// <summary>
        /// Placeholder used before any login. It has its own child container holding itself and
        /// ServerInfo.Disconnected, reports Manifest.Empty, ignores End and refuses StartAsync.
        /// </summary>
        private class DisconnectedSession : ISession
        {
            private readonly IUnityContainer _parentContainer;
            private readonly IUnityContainer _sessionContainer;
            private readonly IRecorder _recorder;

            public DisconnectedSession(IUnityContainer parentContainer)
            {
                Argument.ValidateNotNull(() => parentContainer);

                _parentContainer = parentContainer;
                _sessionContainer = _parentContainer.CreateChildContainer();
                _sessionContainer.RegisterInstance<ISession>(this);
                _recorder = _parentContainer.Resolve<IRecorder>();
                _sessionContainer.RegisterInstance(Server);
            }

            /// <summary>
            /// Getter-only auto-properties that are never assigned, so both this and
            /// IsAppComponentUpdateRequired always return false here.
            /// </summary>
            public bool IsAppUpdateRequired {get;}

            public bool IsAppComponentUpdateRequired {get;}

            public IManifest Manifest
            {
                get
                {
                    return Cyletec.Mugen.Manifest.Empty;
                }
            }

            public IServerInfo Server
            {
                get
                {
                    return ServerInfo.Disconnected;
                }
            }

            public IInstallerEngine CreateInstallerEngine()
            {
                // The empty manifest is joined with the recorder and passed to the engine as its
                // "context" constructor parameter, exactly as the connected session does.
                var fullManifest = Manifest.Join(_recorder);
                return _sessionContainer.Resolve<IInstallerEngine>(new ParameterOverride("context", fullManifest));
            }

            public void End()
            {
            }

            public Task StartAsync(ServerConfiguration selectedServer, string userName, SecureString password)
            {
                // The method is not async, so the exception is thrown at the call itself rather
                // than returned inside a faulted Task.
                throw new Exception("Disconnected session cannot be started.");
            }
        }

        /// <summary>
        /// Used as both the user name and, through OfflinePassword, the password for Local-mode
        /// logins.
        /// </summary>
        private const string OfflineName = "offline";
        private static readonly SecureString OfflinePassword = Utils.UnsecureStringToSecure(OfflineName);
        private static readonly SecureString EmptyPassword = Utils.UnsecureStringToSecure(String.Empty);

        /// <summary>
        /// Built during type initialization from the container returned by ServiceLocator, and
        /// shared by every caller.
        /// </summary>
        public static readonly ISession Disconnected = new DisconnectedSession(ServiceLocator.Get<IUnityContainer>());

        /// <summary>
        /// Starts as Disconnected; within this class only End assigns it, resetting it to
        /// Disconnected.
        /// </summary>
        public static ISession Current { get; set; } = Disconnected;

        private readonly IUnityContainer _parentContainer;
        private readonly IUnityContainer _sessionContainer;
        private readonly IApplicationState _applicationState;
        private readonly IRecorder _recorder;
        private readonly IACManager _accountManager;
        private readonly IInstallerState _installerState;
        private IManifestService _manifestService;
        /// <summary>
        /// Cache for RequiredAppComponents; null means it must be rebuilt, and OnManifestChanged
        /// sets it back to null.
        /// </summary>
        private IList<IFamily> _requiredAppComponenets;
        /// <summary>
        /// Held by both CreateInstallerEngine and End, so the active check and the engine
        /// resolution cannot interleave with disposal of the session container.
        /// </summary>
        private readonly object EndSessionLock = new object();

        /// <summary>
        /// Session-scoped registrations (ISession, and IServerInfo after login) go into the child
        /// container, while shared services are resolved from the parent.
        /// </summary>
        public Session(IUnityContainer parentContainer)
        {
            Argument.ValidateNotNull(() => parentContainer);

            _parentContainer = parentContainer;

            _sessionContainer = _parentContainer.CreateChildContainer();
            _sessionContainer.RegisterInstance<ISession>(this);
            _applicationState = _parentContainer.Resolve<IApplicationState>();
            _accountManager = _parentContainer.Resolve<IACManager>();
            _recorder = _parentContainer.Resolve<IRecorder>();
            _installerState = _parentContainer.Resolve<IInstallerState>();
        }

        public async Task StartAsync(ServerConfiguration selectedServer, string userName, SecureString password)
        {
            Argument.ValidateNotNull(() => selectedServer);

            await LoginAsync(selectedServer, userName, password);

            // Resolved only after LoginAsync, so the IServerInfo that LoginAsync registered is
            // available in the container it comes from.
            _manifestService = _sessionContainer.Resolve<IManifestService>();

            // Fetches the manifest with no cancellation; if this throws, the exception reaches the
            // caller and the change handler below is never attached.
            await _manifestService.GetManifestRemotelyAsync(CancellationToken.None);

            _manifestService.StartCheckingForManifestChanges();

            // From here on, each manifest change clears the cached required-component list.
            _manifestService.ManifestChanged += OnManifestChanged;
        }

        private void OnManifestChanged()
        {
            // Forces the next read of RequiredAppComponents to rebuild the list from the new
            // manifest.
            _requiredAppComponenets = null;
        }

        /// <summary>
        /// Chooses the login path by authentication mode and leaves Server set on success. A failed
        /// check throws AuthenticationException. If the mode matches no case, nothing runs and
        /// whatever Server already holds is registered.
        /// </summary>
        private async Task LoginAsync(ServerConfiguration selectedServer, string userName, SecureString password)
        {
            switch (selectedServer.AuthenticationMode)
            {
                case AuthenticationMode.Local:
                    // Local mode ignores the supplied credentials and logs in with the fixed
                    // offline name and password against the cache override URI.
                    var offlineInfo = SetCredentialsForOfflineMode(_applicationState.ManifestLanguage);

                    if (false == await AuthenticationHelper.Login(offlineInfo))
                    {
                        throw new AuthenticationException(Localization.InstallerViewModel_UnableToContinueWithoutAuth);
                    }

                    // SetCredentials has already assigned Server, so this reassigns the same
                    // object.
                    Server = offlineInfo;

                    break;
                // Basic authentication needs both a non-empty user name and a non-null password;
                // otherwise Errors_BadCredentials is thrown.
                case AuthenticationMode.HTTPBasic:
                    if (String.IsNullOrEmpty(userName) == false && password != null)
                    {
                        var serverInfo = SetCredentials(userName, password, selectedServer, _applicationState.ManifestLanguage);

                        if (serverInfo == null)
                        {
                            throw new AuthenticationException(Localization.InstallerViewModel_UnableToCreateServerInfo);
                        }
                        if (false == await AuthenticationHelper.Login(serverInfo))
                        {
                            throw new AuthenticationException(Localization.InstallerViewModel_UnableToContinueWithoutAuth);
                        }

                        Server = serverInfo;
                    }
                    else
                    {
                        throw new AuthenticationException(Localization.Errors_BadCredentials);
                    }
                    break;

                // Only the user name is required; a null password is replaced with an empty one
                // inside SetCredentials.
                case AuthenticationMode.HTTPNoAuth:
                    if (String.IsNullOrEmpty(userName) == false)
                    {
                        var serverInfo = SetCredentials(userName, password, selectedServer, _applicationState.ManifestLanguage);

                        if (serverInfo == null)
                        {
                            throw new AuthenticationException(Localization.InstallerViewModel_UnableToCreateServerInfo);
                        }

                        // Only this mode copies the two path texts from the application state onto
                        // the server info before login.
                        serverInfo.Cyletec3PTServerPathStartText = _applicationState.Cyletec3PTServerPathStartText;
                        serverInfo.Cyletec3PTServerPathHomeText = _applicationState.Cyletec3PTServerPathHomeText;
                        // The outcome of TryLogin is not inspected; Server is assigned on the next
                        // line either way.
                        await AuthenticationHelper.TryLogin(serverInfo);

                        Server = serverInfo;
                    }
                    else
                    {
                        throw new AuthenticationException(Localization.Errors_BadCredentials);
                    }
                    break;
            }

            // Makes the chosen server resolvable for everything later resolved from the session
            // container, including the manifest service and installer engines.
            _sessionContainer.RegisterInstance(Server);
        }

        /// <summary>
        /// Builds a Local-mode configuration whose URI comes from the
        /// NDI_MANIFEST_IN_CACHE_OVERRIDE constant.
        /// </summary>
        private IServerInfo SetCredentialsForOfflineMode(string locale)
        {
            var serverConfiguration = new ServerConfiguration
            {
                Uri = new Uri(ConfigurationHelpers.NDI_MANIFEST_IN_CACHE_OVERRIDE),
                AuthenticationMode = AuthenticationMode.Local
            };
            return SetCredentials(OfflineName, OfflinePassword, serverConfiguration, locale);
        }

        /// <summary>
        /// Validates its inputs, fetches or creates stored credentials for the current account
        /// user, then builds a ServerInfo, assigns it to Server and returns it. An empty locale
        /// also throws ArgumentNullException.
        /// </summary>
        private IServerInfo SetCredentials(string user, SecureString password, ServerConfiguration serverConfiguration, string locale)
        {
            if (String.IsNullOrEmpty(locale))
            {
                throw new ArgumentNullException("locale");
            }

            Uri serverUri = serverConfiguration.Uri;

            // Example: HTTPNoAuth with a null password continues with an empty password, but
            // HTTPBasic with a null password fails the check below.
            if (password == null && serverConfiguration.AuthenticationMode != AuthenticationMode.HTTPBasic)
            {
                password = Utils.UnsecureStringToSecure(String.Empty);
            }

            if (String.IsNullOrEmpty(user) || password == null || null == serverUri)
            {
                throw new InstallationEngineException(Localization.InstallerModel_InvalidCredentialParameters);
            }

            // Refreshes the account manager so that CurrentUser is read after the refresh.
            _accountManager.Refresh();

            var credentials = _accountManager.CurrentUser.GetNewOrExistingCredentials(user, password, serverConfiguration.AuthenticationMode, serverUri);
            Server = ServerInfo.CreateInstance(serverConfiguration, credentials, locale);
            return Server;
        }

        /// <summary>
        /// Returns the latest release of each PlatformSdk family that the recorder service reports
        /// as not installed; offline sessions also drop releases with no cached package.
        /// </summary>
        private IEnumerable<IRelease> GetRequiredComponentsToUpdate()
        {
            // A deferred query: Any and each ToList below rerun it, including the ServiceLocator
            // lookup and the install check.
            var requiredAppComponents = RequiredAppComponents.Select(f => f.LatestRelease).Where(r => ServiceLocator.Get<IRecorderService>().IsNDIComponentInstalled(r.Id) == false);
            if (requiredAppComponents.Any())
            {
                // In Local mode only cached packages can be used, so those reported by
                // FindNonCachedPackages are removed.
                if (Server.Mode == AuthenticationMode.Local)
                {
                    //Filter out any non-cached packages
                    var nonCachedPackages = _installerState.FindNonCachedPackages(requiredAppComponents.ToList());

                    // Except is a set difference, so duplicate releases also collapse to one.
                    var listToUpgrade = requiredAppComponents.ToList().Except(nonCachedPackages);

                    return listToUpgrade.ToList();
                }
                else
                {
                    return requiredAppComponents.ToList();
                }
            }

            return Enumerable.Empty<IRelease>();
        }

        /// <summary>
        /// Requires IsActive, so it throws until StartAsync has set both Server and a manifest;
        /// then it resolves an engine with the manifest joined to the recorder.
        /// </summary>
        public IInstallerEngine CreateInstallerEngine()
        {
            IInstallerEngine installerEngine;

            lock (EndSessionLock)
            {
                if (IsActive == false)
                {
                    throw new Exception("The session is not active.");
                }

                var fullManifest = Manifest.Join(_recorder);
                installerEngine = _sessionContainer.Resolve<IInstallerEngine>(new ParameterOverride("context", fullManifest));
            }

            return installerEngine;
        }

        /// <summary>
        /// Safe to call before StartAsync: the handler is detached only if a manifest service was
        /// resolved.
        /// </summary>
        public void End()
        {
            lock (EndSessionLock)
            {
                if (_manifestService != null)
                {
                    _manifestService.ManifestChanged -= OnManifestChanged;
                }

                // Disposing the child container releases the registrations this session made,
                // including itself and its IServerInfo.
                _sessionContainer.Dispose();

                Session.Current = Session.Disconnected;
            }
        }

        /// <summary>
        /// Builds the list of families carrying the PlatformSdk attribute on first use, then
        /// returns the cached list until a manifest change clears it.
        /// </summary>
        private IList<IFamily> RequiredAppComponents
        {
            get
            {
                if (_requiredAppComponenets == null)
                {
                    if (Manifest == null)
                    {
                        // A new empty list is returned but not cached, so a later read after the
                        // manifest arrives still builds the real list.
                        return new List<IFamily>();
                    }

                    _requiredAppComponenets = Manifest.Families.Where(f => f.HasAttribute(FamilyAttributes.PlatformSdk)).ToList();
                }

                return _requiredAppComponenets;
            }
        }

        /// <summary>
        /// True only once a server is set and the manifest service has a manifest.
        /// </summary>
        public bool IsActive => null != Server && Manifest != null;

        public IServerInfo Server { get; private set; }

        /// <summary>
        /// Null until StartAsync resolves the manifest service.
        /// </summary>
        public IManifest Manifest => _manifestService?.Manifest;

        public bool IsAppUpdateRequired => Manifest != null && Manifest.ClientUpdateRequired;

        /// <summary>
        /// Recomputed on every read by rerunning GetRequiredComponentsToUpdate.
        /// </summary>
        public bool IsAppComponentUpdateRequired => GetRequiredComponentsToUpdate().Any();
    }
}
