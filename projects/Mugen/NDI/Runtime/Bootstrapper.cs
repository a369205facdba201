using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Unity;
using Unity.Lifetime;
using Cyletec.Mugen;
using Cyletec.NDI.Core.AddIns.Dashboard;
using Cyletec.NDI.UI.Pinning;
using Cyletec.NDI.Connectivity;
using static Cyletec.Zarf.v1.Command;
using Cyletec.NDI.Infrastructure.IO;
using Cyletec.NDI.Infrastructure.Startup;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities;
using Prism.Events;
#if NDI_GUI
using Cyletec.NDI.UI;
#endif

namespace Cyletec.NDI.Runtime
{
    public class Bootstrapper
    {
        private const string GlobalConfigurationFile = "NDIGlobalConfiguration.config";

        public static string ConfigPath => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), GlobalConfigurationFile);

        /// <summary>
        /// The desktop program's container (007 App): the services of both front ends with the WPF
        /// cursor, plus the view models of the GUI (compiled where NDI_GUI is defined).
        /// </summary>
        public static IUnityContainer ConfigureUnity()
        {
            IUnityContainer container = ConfigureUnity(null, new MouseService());
#if NDI_GUI
            // The WPF side: a view model's view is found by name and shown through a data template
            // (registered from here on, so before the modules load); folders are asked for with the
            // folder dialog.
            ViewTemplates.Registrar = DataTemplateManager.RegisterTemplate;
            DefaultMessageDispatcher.FolderPicker = WpfFolderPicker.PickFolderAsync;

            container.RegisterType<IMugenStateMachine, MugenStateMachine>(new ContainerControlledLifetimeManager());
            // One sign-in service: the window's view model takes Authentication, App IAuthenticationService.
            container.RegisterType<Authentication>(new ContainerControlledLifetimeManager());
            container.RegisterFactory<IAuthenticationService>(c => c.Resolve<Authentication>());
            container.RegisterType<IPinService, PinService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IPinLauncherFactory, PinLauncherFactory>();
            container.RegisterType<MainWindowViewModel>();
            container.RegisterType<AboutViewModel>();
            container.RegisterType<DiagnosticsViewModel>();
            container.RegisterType<EnvironmentInfoViewModel>();
            container.RegisterType<FavoritesViewModel>();
#endif
            return container;
        }

        /// <summary>
        /// The services both front ends resolve, none bound to WPF (the command line calls this with
        /// MouseService.None): registered into <paramref name="container"/>, or a fresh container
        /// when it is null. The modules come after, through UseModules.
        /// </summary>
        public static IUnityContainer ConfigureUnity(IUnityContainer container, IMouseService mouseService)
        {
            container = container ?? new UnityContainer();
            container.RegisterInstance(mouseService);
            container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISpecialFolders, SpecialFolders>();
            container.RegisterType<IFileSystem, FileSystem>();

            // IMugenSettings from settings.json in the application data folder.
            container.UseSettings();

            // Add-ins
            container.RegisterFactory<IEnumerable<Cyletec.Mugen.Serializers.IAddInSerializer<IEnvironmentInfo>>>(c => c.Resolve<Cyletec.Mugen.Serializers.IAddInSerializer<IEnvironmentInfo>[]>());
            // Mapping the enumerable to an array makes Unity resolve every named registration,
            // such as "DashboardSerializer", instead of failing on the interface.
            container.RegisterFactory<IEnumerable<Cyletec.Mugen.Serializers.IAddInSerializer<IRelease>>>(c => c.Resolve<Cyletec.Mugen.Serializers.IAddInSerializer<IRelease>[]>());
            container.RegisterType<Cyletec.Mugen.Serializers.IAddInSerializer<IRelease>, Cyletec.NDI.Core.AddIns.Dashboard.DashboardSerializer>("DashboardSerializer");
            container.RegisterType<IDashboardService, DashboardService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDashboardLauncherFactory, DashboardLauncherFactory>();
            // The dashboard launchers are named by HandlerKind values, so a kind without a
            // registration here cannot be resolved by that name.
            container.RegisterType<IDashboardLauncher, DefaultDashboardLauncher>(HandlerKind.TitleContent.ToString());
            container.RegisterType<IDashboardLauncher, DefaultDashboardLauncher>(HandlerKind.SystemUpdate.ToString());
            container.RegisterType<IDashboardLauncher, DefaultDashboardLauncher>(HandlerKind.SystemContent.ToString());

            // One application context (and the module list it reports) for every resolution.
            container.RegisterType<TabMaker>(new ContainerControlledLifetimeManager());
            container.RegisterType<INDIComponentManager, NDIComponentManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IApplicationContext, ApplicationContext>(new ContainerControlledLifetimeManager());

            container.RegisterType<IPinLauncher, DashboardItemPinLauncher>("DashboardItem");

            container.RegisterType<IACManager, ACManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IManifestParser, ManifestParser>();
            container.RegisterType<IRecorderService, RecorderService>();
            container.RegisterType<IInstallerEngine, InstallerEngine>();
            container.RegisterType<IEnvironmentService, EnvironmentService>();
            container.RegisterFactory<IEnumerable<IDiagnostics>>(c => c.Resolve<IDiagnostics[]>());
            container.RegisterType<IViewModelFactory, ViewModelFactory>();
            // Hierarchical lifetime gives each child container its own manifest service instead of
            // one shared instance.
            container.RegisterType<IManifestService, ManifestService>(new HierarchicalLifetimeManager());
            container.RegisterType<ISession, Session>();
            container.RegisterType<ISessionFactory, SessionFactory>();
            container.RegisterType<ISessionManager, SessionManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IPopupManager, PopupManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IAuthenticationService, Authentication>(new ContainerControlledLifetimeManager());
            // The wizard flows the installer tab adds, one set for every step that looks them up.
            container.RegisterType<WizardFlows>(new ContainerControlledLifetimeManager());
            container.RegisterType<IStartupNotifications, StartupNotifications>(new ContainerControlledLifetimeManager());

            container.RegisterType<IDownloader, Downloader>();

            container.RegisterType<ICleanupServiceTask, RecorderCleanup>("recorderCleanup");
            container.RegisterType<ICleanupServiceTask, CacheCleanup>("cacheCleanup");
            // Resolving the cleanup service collects every named cleanup task registered above.
            container.RegisterFactory<IEnumerable<ICleanupServiceTask>>(c => c.Resolve<ICleanupServiceTask[]>());
            container.RegisterType<ICleanupService, CleanupService>();

            // Install to Unity.
            var configurationService = new ConfigurationService(ConfigPath);
            container.RegisterInstance<IConfigurationService>(configurationService);

            // The server list (and cache settings) of the configuration file.
            ConfigurationHelpers.ReadAndSetConfiguration(container.Resolve<IApplicationContext>());

            return container;
        }
    }
}
