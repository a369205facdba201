using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using Cyletec.Mugen.Servers;

using Cyletec.NDI.Runtime;
using Cyletec.NDI.Utilities;
using Unity;
using Unity.Lifetime;

#nullable enable
namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Application root: builds the Unity container, registers the global settings, modules, parser
    /// and query holder, and registers the discovered sources, targets and transformers.
    /// </summary>
    public class GlobalAppState : IApplication
    {
        // Well-known hard-coded location for the config file.
        private const string MUGEN_CONFIG = "NDIGlobalConfiguration.config";
        
        private IGlobalAppState? _gs;

        public IRecorder Recorder => Services.Resolve<IRecorder>();
        public IUnityContainer Services { get; private set; }

        public IAuthenticationService Authentication { get; private set; }

        public IGlobalAppState? GS
        {
            get => _gs;
            set
            {
                // A replacement settings object takes on the current InteractiveMode, because that
                // flag is JsonIgnore'd and would otherwise be lost on reload.
                if (value is not null && _gs is not null)
                {
                    value.InteractiveMode = _gs.InteractiveMode;
                }
                _gs = value;
                // Dereferences _gs, so assigning null throws here, before any registration takes
                // place.
                Services.Resolve<IApplicationContext>().SelectedLanguage = _gs.Login.DataLocale.ToString();
                Services?.RegisterInstance(value!);
                // The same object is registered under both interfaces, so cache consumers always
                // see the current settings.
                Services?.RegisterInstance<ICacheManager>(value!);
                // The installer's state (the wizard reads its cache there) follows the same cache.
                if (Services.IsRegistered<IInstallerState>()) Services.Resolve<IInstallerState>().CacheLocation = value!.CacheLocation;
            }
        }

        public bool QuietMode => GS.QuietMode;

        public bool UseDataLocale { get; set; }

        public GlobalAppState()
        {
            UnitySetup();

            // Must run before the modules and parser are set up, because they resolve
            // IGlobalAppState from the container.
            GS = Services.Resolve<TheGS>();
            // Set here, before the query scan below builds the hardware monitor, which picks its
            // console writer from it.
            GS.InteractiveMode = !Console.IsOutputRedirected;

            // Register all the modules.
            Services.UseModules();

            // The hardware services (in the desktop program HardwareTabModule registers them). The plug-ins get the
            // application context; they are loaded when first asked for, after the query scan below.
            Services.RegisterType<IHardwareEngine, HardwareEngine>(new ContainerControlledLifetimeManager());
            Services.RegisterType<HardwareState>(new ContainerControlledLifetimeManager());
            Services.RegisterType<HardwareMonitor>(new ContainerControlledLifetimeManager());
            Cyletec.NDI.PluginInterfaces.PlatformServices.Initialize(Services.Resolve<IApplicationContext>());

            // Create the parser; it will figure out the commands.
            var parser = new Parser("CommandLineParser", Services);
            Services.RegisterInstance(parser);
            
            // Singleton lifetime, so every command class shares one set of named sources and
            // targets.
            Services.RegisterType<QueryHolder>(new ContainerControlledLifetimeManager());
            var queryHolder = Services.Resolve<QueryHolder>();
            // Locate objects that implement our query and storage roles and
            // register them with Unity by name.
            // There is a convention that used to be the MEF system that the location
            // of the name encodes whether this object is a query source, a storage target
            // or a transformer.  We will keep that approach - and inherit some of the name hints
            // for sample objects from the MEF approach.
            // 
            // Query sources should have a name that starts with 'qsrc' for type.  They could
            // be named qsrcStores or qsrc_Stores or qsrcsomething - any prefix of qsrc works.
            // storage targets start with 'qdst', for type. (dst for 'destination').
            // transformers start with qxform, as they should accept a source and feed a result
            // to a destination.
            // Check all assemblies for classes that need to inserted into Unity.

            var appAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach(var appAssembly in appAssemblies)
            {   
                // A type that cannot load (one bound to WPF, under Mono) is skipped with its
                // ReflectionTypeLoadException; the types that loaded are still scanned.
                Type[] appTypes;
                try { appTypes = appAssembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { appTypes = ex.Types.Where(t => t != null).ToArray(); }
                // The match is case-sensitive and on the prefix only, for example "qsrcStores" or
                // "qsrc_Stores".
                var qrySrcTypes = from type in appTypes
                                     where type.Name.IndexOf("qsrc") == 0
                                     select type;

                var storageTypes = from type in appTypes
                                     where type.Name.IndexOf("qdst") == 0
                                     select type;
    
                var transTypes = from type in appTypes
                                     where type.Name.IndexOf("qxform") == 0
                                     select type;

                foreach(var qsrctype in qrySrcTypes)
                {
                    // A type that does not implement the interface makes the as-cast null, and
                    // that null is what gets added.
                    var newQsrc = Services.Resolve(qsrctype) as IGenericQuerySource;
                    queryHolder.Add(newQsrc);
                }

                foreach(var dsttype in storageTypes)
                {
                    var destObject = Services.Resolve(dsttype) as IGenericStorageTarget;
                    queryHolder.Add(destObject);
                }

                foreach(var xformtype in transTypes)
                {
                    var destObject = Services.Resolve(xformtype) as IGenericStorageTarget;
                    queryHolder.AddDataTransformer(destObject);
                }
            }

            Authentication = Services.Resolve<IAuthenticationService>();
        }

        // replace this function with more components for modules as necessary, this sets up the ICommandCenter
        // portion of the process output handler.  The full override for Output are in the commandprocessoutputhandler.
        private void UnitySetup()
        {
            Telemetry.IsAllPermissionsGranted();

            Services = Bootstrapper.ConfigureUnity(null, MouseService.None);
            //make self available for any classes implementing IApplication
            Services.RegisterInstance<IApplication>(this);
            Services.RegisterType<IOAuthSignInProvider, CmdOAuthSignInWithNdiProvider>();
            Services.RegisterType<IMugenStateMachine, MugenStateMachine>(new ContainerControlledLifetimeManager());
            Services.RegisterType<Cyletec.NDI.UI.Dialogs.IMessageDispatcher, ConsoleMessageDispatcher>(
                new ContainerControlledLifetimeManager());
            Services.RegisterType<Cyletec.NDI.Infrastructure.IProcessOutputHandler, CommandProcessOutputHandler>(
                new ContainerControlledLifetimeManager());
        }

        // Note that starting your session must happen before you use
        // any of the methods that talk to the back end server. Otherwise
        // the Download Session isn't setup and we get null refs, which is hard to fix.

        // This method waits on the authentication popup.
        public async Task StartSessionAsync()
        {
            await AuthenticateAsync(GS.Login.ServerID, GS.Login.UserName, GS.Login.NonInteractivePassword);
        }

        public async Task AuthenticateAsync(string? serverName = null, string? username = null, string? password = null)
        {
            // Any existing connection is signed out first, so each call starts from a fresh
            // session.
            if (Authentication.IsConnected)
            {
                await Authentication.SignOut(true);
            }

            Authentication.Popup.SelectedServer =
                Authentication.Popup.Servers.FirstOrDefault(s => s.Name == serverName);
            Authentication.Popup.UserName = username;
            Authentication.Popup.Password = Cyletec.Mugen.Utils.UnsecureStringToSecure(password)!;
            var dialogResult = Cyletec.NDI.UI.Dialogs.PopupResult.Cancel;
            Exception? caughtException = null;
            try
            {
                dialogResult = await Authentication.Popup.ConnectAsync(true);
            }
            catch(Exception e)
            {
                caughtException = e;
                // Any exception is kept and rethrown below. Rethrowing with throw e resets its
                // stack trace.
                dialogResult = Cyletec.NDI.UI.Dialogs.PopupResult.Cancel;
            }

            if (dialogResult != Cyletec.NDI.UI.Dialogs.PopupResult.OK)
            {
                if (caughtException is not null)
                {
                    throw caughtException;
                }

                // Errors are reported in a fixed order: a thrown exception first, then the popup's
                // failure reason, then a generic AuthenticationException.
                if (Authentication.Popup.FailureReason is not null)
                {
                    throw Authentication.Popup.FailureReason;

                }

                throw new AuthenticationException();
            }

            // The session is only set after a successful sign-in; the back-end calls need it.
            Services.Resolve<ISessionManager>().Current = Authentication.Popup.Session;
        }
    }
}
