/*
 * Resolves a dashboard launcher from the Unity container by registration name, which
 * DashboardService passes as the item type.
 */
using Unity;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
	public class DashboardLauncherFactory : IDashboardLauncherFactory
	{
		private readonly IUnityContainer _container;

		public DashboardLauncherFactory(IUnityContainer container)
		{
			_container = container;
		}

		public IDashboardLauncher GetLauncher(string name)
		{
			return _container.Resolve<IDashboardLauncher>(name);
		}
	}
}
