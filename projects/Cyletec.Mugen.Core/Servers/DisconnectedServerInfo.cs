/*
 * Describes a server with no connection: it is built with an unknown authentication mode and
 * Credentials.None, login finishes at once, and the locale is always "en".
 */
using System.Threading.Tasks;

namespace Cyletec.Mugen.Servers
{
	public class DisconnectedServerInfo : ServerInfo
    {
        /// <summary>
        /// Callers need no configuration or credentials to create it.
        /// </summary>
        public DisconnectedServerInfo() : this(new ServerConfiguration { AuthenticationMode = AuthenticationMode.Unknown }, Credentials.None)
        {            
        }

        private DisconnectedServerInfo(ServerConfiguration serverConfiguration, ICredentials credentials) : base(serverConfiguration, credentials)
        {            
        }

        public override Task LoginAsync()
        {
            // Returns an already finished task, so awaiting it contacts nothing.
            return Task.CompletedTask;
        }

        public override string Locale => "en";
    }
}
