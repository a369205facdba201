/*
 * Sets up the installer's services in a Unity container, all from the constructor. It first
 * registers the state singleton, the serializers, the recorder, the engine and the manifest
 * services, and then uses the extension chain for installers, pins, dashboards, servers, session
 * tasks and downloads. Only after all of that does it initialize the recorder. If loading the
 * recorder fails, it backs up the recorder file, tells the user, deletes the file and starts again
 * with a new recorder.
 */
using Cyletec.Mugen;
using Cyletec.Mugen.Servers;
using Cyletec.Mugen.Serializers;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Core.AddIns.Dashboard;
using Cyletec.NDI.Infrastructure;
using Cyletec.NDI.Infrastructure.Downloads;
using Cyletec.NDI.Infrastructure.Servers;
using Cyletec.NDI.Infrastructure.Startup;
using Cyletec.NDI.Utilities;
using System.Collections.Generic;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Cyletec.Mugen
{
    public sealed class InstallerModule : IMugenTabModule
    {
        public InstallerModule(IUnityContainer container)
        {
            // The container-controlled lifetime makes a single InstallerState. Every
            // IInstallerState resolution shares it, and so does ICacheManager through the
            // RegisterInstance at the end of the chain below, which resolves and casts this same
            // instance.
            container.RegisterType<IInstallerState, InstallerState>(new ContainerControlledLifetimeManager());
            // When resolved as an array, Unity returns all named registrations of the serializer
            // type. This factory lets constructors ask for an IEnumerable and still receive that
            // full set.
            container.RegisterFactory<IEnumerable<IAddInSerializer<IEnvironmentInfo>>>(c => c.Resolve<IAddInSerializer<IEnvironmentInfo>[]>());
            container.RegisterFactory<IEnumerable<IAddInSerializer<IRelease>>>(c => c.Resolve<IAddInSerializer<IRelease>[]>());
            MugenXmlDataParser.UseSerializers(container);
            // InjectionConstructor makes Unity use the constructor that takes IApplicationContext
            // and ISerializerFactory. The lifetime manager makes that recorder a singleton.
            container.RegisterType<IRecorder, Recorder>(new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(IApplicationContext), typeof(ISerializerFactory)));
            container.RegisterType<IRecorderService, RecorderService>();
            container.RegisterType<IInstallerEngine, InstallerEngine>();
            container.RegisterType<IEnvironmentService, EnvironmentService>();
            container.RegisterType<IManifestService, ManifestService>(new HierarchicalLifetimeManager());
            container.RegisterType<IManifestParser, ManifestParser>();
            container.UseInstallers()
                     .UsePins()
                     .UseDashboards()
                     .UseServers()
                     .RegisterType<ISessionTask, ManifestSessionTask>("ManifestSessionTask")
                     .RegisterType<ISessionTask, CacheManagerSessionTask>("SessionTask")
                     .RegisterType<ISessionTask, AppComponentSessionTask>("AppComponentSessionTask")
                     .RegisterType<IAppUpdateServices, AppUpdateServices>()
                     .RegisterType<IDownloaderFactory, DownloaderFactory>()
                     .RegisterType<IDownloader, Downloader>()
                     .RegisterType<IEnvironmentInfo, EnvironmentInfo>()
                     .RegisterInstance<ICacheManager>((ICacheManager)container.Resolve<IInstallerState>());

            // This runs after every registration so that the recorder and its fallback path can
            // resolve what they depend on.
            InitializeRecorder(container);
        }

        /// <summary>
        /// Any exception from resolving or initializing the recorder leads to the recovery path. A
        /// failure in the second Initialize is not caught, so it escapes the module constructor.
        /// </summary>
        private static void InitializeRecorder(IUnityContainer container)
        {
            try
            {
                var recorder = (Recorder)(container.Resolve<IRecorder>());
                recorder.Initialize();
            }
            catch
            {
                string destinationPath;
                // destinationPath is used only in the message shown when the backup succeeded.
                bool wasBackedUp = container.Resolve<ISerializerFactory>()
                                   .GetRecorderSerializer(Recorder.DefaultRecorderFile)
                                   .TryMakeBackup(out destinationPath);
                var notifications = container.Resolve<IStartupNotifications>();
                if (wasBackedUp)
                {
                    notifications.Push(string.Format(Localization.RecorderFailedToLoad, destinationPath));
                }
                else
                {
                    notifications.Push(Localization.RecorderFailedToLoadNoBackup);
                }
                // Removing the unreadable file means the replacement recorder starts without it.
                FileSystemUtils.SafeFileDelete(Recorder.DefaultRecorderFile);
                // Registering again replaces the singleton registration, so the next Resolve
                // builds a new Recorder instead of returning the one that failed.
                container.RegisterType<IRecorder, Recorder>(new ContainerControlledLifetimeManager(), new InjectionConstructor(typeof(IApplicationContext), typeof(ISerializerFactory)));
                var newRecorder = (Recorder)(container.Resolve<IRecorder>());
                newRecorder.Initialize();
            }
        }

        /// <summary>
        /// The tab members return empty or zero values; this module does its work through the
        /// constructor's registrations.
        /// </summary>
        public string Header => string.Empty;
        public string Description => string.Empty;
        public string TabIconPath => string.Empty;
        public uint TabPreferredOrder => 0;

        public StateMachineViewModelBase CreateTabContent()
        {
            return null;
        }

        public void Dispose()
        {
            // Do nothing at this time
        }

        public StateMachineViewModelBase StartOnNode()
        {
            return null;
        }

    }
}
