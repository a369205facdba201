/*
 * Manages one logged-in session. A Session gets its own Unity child container, logs into the
 * chosen server according to its authentication mode, registers the resulting IServerInfo in that
 * container and then awaits each ISessionTask's startup hook. StartAsync must run before Get,
 * because Get refuses to resolve anything until Server is set. End disposes the child container
 * and points the session manager back at its disconnected session. DisconnectedSession stands in
 * when nobody is logged in and builds a fresh child container for every Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Unity;
using Cyletec.NDI.Infrastructure.Servers;
using Cyletec.NDI.Utilities;
using Unity.Resolution;

namespace Cyletec.Mugen
{
    public class Session : ISession
    {
        private const string OfflineName = "offline";

        private static readonly SecureString OfflinePassword = Utils.UnsecureStringToSecure(OfflineName);
        private static readonly SecureString EmptyPassword = Utils.UnsecureStringToSecure(string.Empty);

        private readonly IUnityContainer _parentContainer;
        /// <summary>
        /// Child of _parentContainer that holds registrations living only as long as this session;
        /// End disposes it.
        /// </summary>
        private readonly IUnityContainer _sessionContainer;

        private readonly IApplicationContext _applicationState;
        private readonly IACManager _accountManager;
        private readonly IServerInfoFactory _serverFactory;
        private readonly ISessionManager _sessionManager;      

        /// <summary>
        /// Shared by Get and End so that a resolve cannot run while the child container is being
        /// disposed.
        /// </summary>
        private readonly object EndSessionLock = new object();

        public Session(IUnityContainer parentContainer)
        {
            if (parentContainer == null)
                throw new ArgumentNullException(nameof(parentContainer));

            _parentContainer = parentContainer;
            // Session-scoped registrations go into the child, so they do not leak into the parent
            // container.
            _sessionContainer = _parentContainer.CreateChildContainer();
            // Lets anything resolved through this session receive this instance as its ISession.
            _sessionContainer.RegisterInstance<ISession>(this);

            _applicationState = _parentContainer.Resolve<IApplicationContext>();
            _accountManager = _parentContainer.Resolve<IACManager>();
            _serverFactory = _parentContainer.Resolve<IServerInfoFactory>();
            _sessionManager = _parentContainer.Resolve<ISessionManager>();

        }

        public async Task StartAsync(ServerConfiguration selectedServer, string userName, SecureString password)
        {
            if (selectedServer == null)
                throw new ArgumentNullException(nameof(selectedServer));

            // Login comes first: the session tasks are resolved from the child container only
            // after LoginAsync has registered the IServerInfo there, so a task can take it as a
            // dependency.
            await LoginAsync(selectedServer, userName, password);

            var tasks = _sessionContainer.Resolve<IEnumerable<ISessionTask>>();

            // Tasks run one at a time; each startup is awaited before the next begins, and an
            // exception from one stops the rest.
            foreach (var task in tasks)
            {
                await task.OnStartupAsync();
            }
        }

        private async Task LoginAsync(ServerConfiguration selectedServer, string userName, SecureString password)
        {
            // The server's authentication mode decides which credentials are built and whether a
            // login round trip happens.
            switch (selectedServer.AuthenticationMode)
            {
                // An unknown mode skips authentication and wraps only the given user name in an
                // OfflineInfo.
                case AuthenticationMode.Unknown:
                    Server = new OfflineInfo(selectedServer, new Credentials(userName));
                    break;
                case AuthenticationMode.Offline:
                    // Offline mode ignores the supplied user name and password and logs in with
                    // the fixed offline credentials against the cached manifest location.
                    IServerInfo server = SetCredentialsForOfflineMode(_applicationState.SelectedLanguage);
                    if (!await Login(server, null))
                    {
                        throw new AuthenticationException(Localization.InstallerViewModel_UnableToContinueWithoutAuth);
                    }
                    Server = server;
                    break;
                case AuthenticationMode.ReferenceServerV1:
                case AuthenticationMode.OAuthEx:
                case AuthenticationMode.DeathRay1:
                    // These modes need both a non-empty user name and a password; a missing one
                    // fails as bad credentials before any server is created.
                    if (!string.IsNullOrEmpty(userName) && password != null)
                    {
                        server = SetCredentials(userName,
                            password,
                            selectedServer);
                        if (server == null)
                            throw new AuthenticationException(Localization.InstallerViewModel_UnableToCreateServerInfo);

                        if (!await Login(server, null))
                        {
                            throw new AuthenticationException(Localization.InstallerViewModel_UnableToContinueWithoutAuth);
                        }
                        Server = server;
                    }
                    else
                        throw new AuthenticationException(Localization.Errors_BadCredentials);
                    break;
                case AuthenticationMode.OfficialPortalV1:
                    // Only the user name is required here; a null password becomes an empty one
                    // inside SetCredentials.
                    if (!string.IsNullOrEmpty(userName))
                    {
                        server = SetCredentials(userName, password, selectedServer);
                        if (server == null)
                            throw new AuthenticationException(Localization.InstallerViewModel_UnableToCreateServerInfo);
                        // TryLogin is Login with no application context, the same call the
                        // branches above make.
                        if (!await TryLogin(server))
                        {
                            throw new AuthenticationException(Localization.InstallerViewModel_UnableToContinueWithoutAuth);
                        }
                        Server = server;
                    }
                    else
                        throw new AuthenticationException(Localization.Errors_BadCredentials);
                    break;
            }
            // Register created ServerInfo into the session container.
            _sessionContainer.RegisterInstance(Server);
        }

        public static async Task<bool> TryLogin(IServerInfo server)
        {
            return await Login(server, null);
        }

        /// <summary>
        /// Authenticates the server, then saves the proxy credentials on it if any are set and
        /// either no context is given or its NetworkProxyEnabled setting is true (default false). A
        /// failed login returns false from IsAuthenticated rather than throwing.
        /// </summary>
        public static async Task<bool> Login(IServerInfo server, IApplicationContext appState)
        {
            if (server == null)
                throw new ArgumentNullException(nameof(server));

            await server.LoginAsync();

            if (Proxy.Credentials != null)
            {
                if (appState == null || appState.Settings.GetSettingValue("NetworkProxyEnabled", false))
                {
                    server.SaveProxyAuthentication(Proxy.Credentials);
                }
            }

            return server.IsAuthenticated;
        }

        private IServerInfo SetCredentialsForOfflineMode(string locale)
        {
            // The offline user name doubles as the password, and the server URI is the
            // cached-manifest override rather than a remote address.
            IServerInfo serverInfo = SetCredentials(OfflineName, OfflinePassword, new ServerConfiguration
            {
                Uri = new Uri(ConfigurationHelpers.NDI_MANIFEST_IN_CACHE_OVERRIDE),
                AuthenticationMode = AuthenticationMode.Offline
            });
            return serverInfo;
        }

        private IServerInfo SetCredentials(string user, SecureString password, ServerConfiguration serverConfiguration)
        {
            var selectedServer = serverConfiguration.Uri;
            // Example: OfficialPortalV1 with a null password gets an empty SecureString here,
            // while ReferenceServerV1 keeps null and so throws just below.
            if (password == null && serverConfiguration.AuthenticationMode != AuthenticationMode.ReferenceServerV1)
                password = Utils.UnsecureStringToSecure(string.Empty);

            if (string.IsNullOrEmpty(user) || password == null || null == selectedServer)
                throw new InstallationEngineException(Localization.InstallerModel_InvalidCredentialParameters);

            // Refreshes the account data before looking up or adding credentials for this user,
            // mode and server URI.
            _accountManager.Refresh();
            var selectedCredentials = _accountManager.CurrentUser.GetNewOrExistingCredentials(user, password, serverConfiguration.AuthenticationMode, selectedServer);

            // Assigns Server as a side effect, so Server already holds the new instance before its
            // login result is known.
            Server = _serverFactory.CreateInstance(serverConfiguration, selectedCredentials);
            return Server;
        }

        /// <summary>
        /// Resolves T from the session container. Each key names a constructor parameter: ("path",
        /// "x") becomes a ParameterOverride for a parameter called path. Throws while Server is
        /// null.
        /// </summary>
        public T Get<T>(params KeyValuePair<string, object>[] constructorOverrides)
        {
            lock (EndSessionLock)
            {
                if (!IsActive)
                    throw new Exception("The session is not active.");

                var overrides = constructorOverrides.Select(kvp => new ParameterOverride(kvp.Key, kvp.Value)).ToArray();
                return _sessionContainer.Resolve<T>(overrides);
            }
        }

        /// <summary>
        /// Disposes the child container and makes the manager's disconnected session current again;
        /// Server is not cleared.
        /// </summary>
        public void End()
        {
            lock (EndSessionLock)
            {
                _sessionContainer.Dispose();
                _sessionManager.Current = _sessionManager.Disconnected;
            }
        }

        /// <summary>
        /// True once a login branch has assigned Server.
        /// </summary>
        public bool IsActive => Server != null;

        public IServerInfo Server { get; private set; }
        
        /// <summary>
        /// Placeholder session used when nobody is logged in; its Server is always
        /// ServerInfo.Disconnected.
        /// </summary>
        internal class DisconnectedSession : ISession
        {
            private readonly IUnityContainer _services;

            public bool IsAppComponentUpdateRequired { get; }

            public IServerInfo Server => ServerInfo.Disconnected;

            public DisconnectedSession(IUnityContainer services)
            {
                _services = services;
            }

            public T Get<T>(params KeyValuePair<string, object>[] constructorOverrides)
            {
                // Builds a new child container on every call, so singletons registered in it are
                // not shared between calls.
                var session_container = _services.CreateChildContainer();
                session_container.RegisterInstance<ISession>(this);
                session_container.RegisterInstance(Server);
                var overrides = constructorOverrides.Select(kvp => new ParameterOverride(kvp.Key, kvp.Value)).ToArray();

                return session_container.Resolve<T>(overrides);
            }

            /// <summary>
            /// Nothing to release, since no container is kept between calls.
            /// </summary>
            public void End()
            {           
            }

            /// <summary>
            /// A disconnected session is a fixed placeholder and cannot log in.
            /// </summary>
            public Task StartAsync(ServerConfiguration selectedServer, string userName, SecureString password)
            {
                throw new Exception("Disconnected session cannot be started.");
            }
        }
    }
}
