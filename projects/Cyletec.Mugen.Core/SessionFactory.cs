/*
 * Creates sessions by resolving ISession from the injected Unity container on each call. Whether
 * each call gets a new or shared instance depends on how ISession is registered.
 */
using Unity;
using Cyletec.NDI.Infrastructure;

namespace Cyletec.Mugen {
	public class SessionFactory : ISessionFactory {
		private readonly IUnityContainer _unityContainer;

		public SessionFactory(IUnityContainer unityContainer) {
			_unityContainer = unityContainer;
		}

		public ISession CreateSession() {
			return _unityContainer.Resolve<ISession>();
		}
	}
}
