using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Microsoft.Practices.Unity;
using Cyletec.Mugen;
using Cyletec.NDI.Core.AddIns.Dashboard;
using Cyletec.NDI.UI.Pinning;
using Cyletec.NDI.Connectivity;
using Cyletec.Zarf.v1.Command;

namespace Cyletec.NDI.Runtime
{
    public class Bootstrapper
    {
        private const string GlobalConfigurationFile = "NDIGlobalConfiguration.config";

        public static string ConfigPath => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), GlobalConfigurationFile);

        /// <summary>
        /// Builds a fresh container on every call and points the static hooks below at it, so
        /// calling this again replaces the container those hooks use.
        /// </summary>
        public static IUnityContainer ConfigureUnity()
        {
            IUnityContainer container = new UnityContainer(); 

            // Settings must exist before line 48 registers them as IMugenSettings; an empty
            // settings dictionary is used when none were loaded.
            if(UIApplicationState.Instance.Settings == null)
            {
                UIApplicationState.Instance.Settings = new MugenSettings(new Dictionary<string, string>());
            }

            // The parser and service locator get the container before any registration, so they
            // resolve against whatever is registered by the time they are used.
            MugenXmlDataParser.Unity = container;
            ServiceLocator.Initialize(container);

            // Add-ins
            container.RegisterType<IEnumerable<Cyletec.Mugen.Serializers.IAddInSerializer<IEnvironmentInfo>>, Cyletec.Mugen.Serializers.IAddInSerializer<IEnvironmentInfo>[]>();
            // Mapping the enumerable to an array makes Unity resolve every named registration,
            // such as "DashboardSerializer", instead of failing on the interface.
            container.RegisterType<IEnumerable<Cyletec.Mugen.Serializers.IAddInSerializer<IRelease>>, Cyletec.Mugen.Serializers.IAddInSerializer<IRelease>[]>();
            container.RegisterType<Cyletec.Mugen.Serializers.IAddInSerializer<IRelease>, Cyletec.NDI.Core.AddIns.Dashboard.DashboardSerializer>("DashboardSerializer");
            container.RegisterType<IDashboardService, DashboardService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDashboardLauncherFactory, DashboardLauncherFactory>();
            // The dashboard launchers are named by HandlerKind values, so a kind without a
            // registration here cannot be resolved by that name.
            container.RegisterType<IDashboardLauncher, DefaultDashboardLauncher>(HandlerKind.TitleContent.ToString());
            container.RegisterType<IDashboardLauncher, DefaultDashboardLauncher>(HandlerKind.SystemUpdate.ToString());
            container.RegisterType<IDashboardLauncher, DefaultDashboardLauncher>(HandlerKind.SystemContent.ToString());

            // The same state object is registered under its class and both interfaces, so every
            // resolution shares one instance.
            container.RegisterInstance(UIApplicationState.Instance);
            container.RegisterInstance(UIApplicationState.Instance as IUIApplicationState);
            container.RegisterInstance(UIApplicationState.Instance as IApplicationState);
            container.RegisterInstance<IMugenSettings>(UIApplicationState.Instance.Settings);

            container.RegisterType<IPinService, PinService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IPinLauncherFactory, PinLauncherFactory>();
            container.RegisterType<IPinLauncher, DashboardItemPinLauncher>("DashboardItem");

            container.RegisterType<IACManager, ACManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IManifestParser, ManifestParser>();
            container.RegisterInstance<IRecorder>(new Recorder());
            container.RegisterType<IRecorderService, RecorderService>();
            container.RegisterType<IInstallerEngine, InstallerEngine>();
            container.RegisterType<IEnvironmentService, EnvironmentService>();
            container.RegisterType<IEnumerable<IDiagnostics>, IDiagnostics[]>();
            container.RegisterType<IViewModelFactory, ViewModelFactory>();
            container.RegisterType<MainWindowViewModel>();
            container.RegisterType<AboutViewModel>();
            container.RegisterType<DiagnosticsViewModel>();
            container.RegisterType<StateMachineViewModel>();
            container.RegisterType<EnvironmentInfoViewModel>();
            container.RegisterType<FavoritesViewModel>();
            container.RegisterType<HardwareFavoritePopup>();
            container.RegisterType<IObjectCreator, ObjectCreator>();
            // Hierarchical lifetime gives each child container its own manifest service instead of
            // one shared instance.
            container.RegisterType<IManifestService, ManifestService>(new HierarchicalLifetimeManager());
            container.RegisterType<ISession, Session>();
            container.RegisterType<ISessionFactory, SessionFactory>();

            container.RegisterType<IDownloader, Downloader>();

            container.RegisterType<ICleanupServiceTask, RecorderCleanup>("recorderCleanup");
            container.RegisterType<ICleanupServiceTask, CacheCleanup>("cacheCleanup");
            // Resolving the cleanup service collects every named cleanup task registered above.
            container.RegisterType<IEnumerable<ICleanupServiceTask>, ICleanupServiceTask[]>();
            container.RegisterType<ICleanupService, CleanupService>();

            // Install to Unity.
            var configurationService = new ConfigurationService(ConfigPath);
            container.RegisterInstance<IConfigurationService>(configurationService);

            // Tab Maker Setup
            TabMaker.Singleton.Container = container;
            TabMaker.Singleton.ImportModules();
            TabMaker.Singleton.InitializeModules();
            var manager = new NDIComponentManager(TabMaker.Singleton.Modules);
            container.RegisterInstance<INDIComponentManager>(manager);

            return container;
        }
    }
}
