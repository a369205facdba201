/*
 * StartAsync opens the session for a server and user, Get returns a T built with named constructor
 * overrides, and End closes the session.
 */
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>A signed-in session against a server.</summary>
    public interface ISession
    {
        Task StartAsync(ServerConfiguration selectedServer, string userName, SecureString password);

        T Get<T>(params KeyValuePair<string, object>[] constructorOverrides);

        void End();

        IServerInfo Server { get; }
    }
}
