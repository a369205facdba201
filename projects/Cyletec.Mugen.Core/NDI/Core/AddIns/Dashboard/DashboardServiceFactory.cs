/*
 * Wires dashboard handling into a Unity container: one shared dashboard service, a launcher
 * factory, launchers named by handler kind, a pin launcher and an add-in serializer for releases.
 * UseDashboards must run during container setup, before any of these types is resolved.
 */
using System;
using Unity;
using Unity.Lifetime;
using Cyletec.Mugen;
using Cyletec.Mugen.Serializers;
using Cyletec.NDI.Common;
using Cyletec.NDI.UI.Pinning;
using static Cyletec.Zarf.v1.Command;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
    public class DashboardException : Exception
    {
        public DashboardException(string message) : base(message) { }
    }

    public static class DashboardExtensions
    {
        /// <summary>
        /// DashboardService is one instance per container. Launcher, Updater and Generic all
        /// resolve to DefaultDashboardLauncher by name. Returns the container for chaining.
        /// </summary>
        public static IUnityContainer UseDashboards(this IUnityContainer services)
        {
            services.RegisterType<IDashboardService, DashboardService>(new ContainerControlledLifetimeManager());
            // With no lifetime manager, each resolve builds a new factory.
            services.RegisterType<IDashboardLauncherFactory, DashboardLauncherFactory>();
            services.RegisterType<IDashboardLauncher, DefaultDashboardLauncher>(HandlerKind.Launcher.ToString());
            services.RegisterType<IDashboardLauncher, DefaultDashboardLauncher>(HandlerKind.Updater.ToString());
            services.RegisterType<IDashboardLauncher, DefaultDashboardLauncher>(HandlerKind.Generic.ToString());
            // A named registration is found only by resolving with the same name, here
            // "DashboardItem".
            services.RegisterType<IPinLauncher, DashboardItemPinLauncher>("DashboardItem");
            services.RegisterType < IAddInSerializer <IRelease>, DashboardSerializer>("DashboardSerializer");
            return services;
        }
    }
}
