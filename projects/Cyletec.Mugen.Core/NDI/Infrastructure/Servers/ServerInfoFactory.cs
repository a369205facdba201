using Cyletec.Mugen;
using Unity;
using Unity.Resolution;

namespace Cyletec.NDI.Infrastructure.Servers
{
    /// <summary>
    /// Creates the <see cref="IServerInfo"/> registered under the configuration's authentication
    /// mode name (InstallerModuleExtensions.UseServers), asking for the manifest in the selected
    /// language.
    /// </summary>
    public class ServerInfoFactory : IServerInfoFactory
    {
        private readonly IUnityContainer _container;

        public ServerInfoFactory(IUnityContainer container)
        {
            _container = container;
        }

        public IServerInfo CreateInstance(ServerConfiguration serverConfiguration, ICredentials credentials)
        {
            var server = _container.Resolve<IServerInfo>(serverConfiguration.AuthenticationMode.ToString(),
                new ParameterOverride("serverConfiguration", serverConfiguration),
                new ParameterOverride("credentials", credentials));
            if (server is ServerInfo serverInfo)
                serverInfo.Locale = _container.Resolve<IApplicationContext>().SelectedLanguage;
            return server;
        }
    }
}
