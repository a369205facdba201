using Unity;
using Unity.Lifetime;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Loads the tab modules into a container built by the composition root (004 Bootstrapper);
    /// both front ends call it (007 App, 008 GlobalAppState).
    /// </summary>
    public static class ModuleContainerExtensions
    {
        /// <summary>
        /// Imports the modules through the container's one TabMaker (only from assemblies that pass
        /// Utils.IsValidNDIAssembly); TabMaker and INDIComponentManager are registered as singletons
        /// when the container does not have them yet, so the component manager sees these modules.
        /// </summary>
        public static IUnityContainer UseModules(this IUnityContainer container)
        {
            if (!container.IsRegistered<TabMaker>())
            {
                container.RegisterType<TabMaker>(new ContainerControlledLifetimeManager());
            }
            if (!container.IsRegistered<INDIComponentManager>())
            {
                container.RegisterType<INDIComponentManager, NDIComponentManager>(new ContainerControlledLifetimeManager());
            }
            container.Resolve<TabMaker>().ImportModules();
            return container;
        }
    }
}
