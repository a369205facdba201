/*
 * Resolves a dashboard launcher from the Unity container by registration name. DashboardService
 * passes an item's ItemType as that name.
 */
using Microsoft.Practices.Unity;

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
