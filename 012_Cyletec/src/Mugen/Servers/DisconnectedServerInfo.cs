/*
 * Represents having no server. It is built with AuthenticationMode.None and Credentials.None, and
 * its login succeeds at once without any request. Its locale is read from the application's
 * selected language through the service locator on every access, not stored.
 */
using System.Threading.Tasks;

using Cyletec.NDI.App.Utilities;

namespace Cyletec.Mugen.Servers
{
    public class DisconnectedServerInfo : ServerInfo
    {
        public DisconnectedServerInfo()
            : this(new ServerConfiguration {AuthenticationMode = AuthenticationMode.None}, Credentials.None)
        { }

        private DisconnectedServerInfo(ServerConfiguration serverConfiguration, ICredentials credentials)
            : base(serverConfiguration, credentials)
        {

        }
        public override Task<bool> LoginAsync()
        {
            return Task.FromResult(true);
        }

        public override string Locale
        {
            get { return ServiceLocator.Get<IApplicationState>().SelectedLanguage; }
        }
    }
}
