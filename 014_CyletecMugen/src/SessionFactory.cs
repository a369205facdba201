/*
 * Creates sessions by resolving ISession from the injected Unity container, so that container's
 * ISession registration decides the concrete type and lifetime.
 */
using Microsoft.Practices.Unity;
using Cyletec.NDI.Common;

namespace Cyletec.Mugen
{
    public class SessionFactory : ISessionFactory
    {
        private readonly IUnityContainer _unityContainer;

        public SessionFactory(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
        }

        public ISession CreateSession()
        {
            return _unityContainer.Resolve<ISession>();
        }
    }
}
