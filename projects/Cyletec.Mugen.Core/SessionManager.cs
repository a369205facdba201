/*
 * Holds the current session, which starts as the shared disconnected session that Session.End
 * restores; CreateSession resolves a new ISession from the container but does not make it current.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Unity;

namespace Cyletec.Mugen
{
    public class SessionManager:ISessionManager
    {
        private readonly IUnityContainer _unityContainer;

        public SessionManager(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
            Disconnected = unityContainer.Resolve<Session.DisconnectedSession>();
            Current = Disconnected;
        }

        public ISession CreateSession()
        {
            return _unityContainer.Resolve<ISession>();
        }

        public ISession Current { get; set; }
        public ISession Disconnected { get; }
    }
}
