using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.NDI.Infrastructure.IO;
using Cyletec.NDI.Infrastructure.Startup;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.UI.Pinning;
using Cyletec.NDI.Utilities;
using Cyletec.Zarf;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Unity;
using Unity.Lifetime;
using Xunit;

// The harnesses share the NDI data folder (recorder, settings, log) and the program's statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program's container in a temp folder: the NDI data folder (recorder, settings, cache,
/// tracking) under XDG_DATA_HOME, a package cache of local zarfs, and the command-line flag.
/// </summary>
public sealed class Harness : IDisposable
{
    static readonly string DataRoot = Path.Combine(Path.GetTempPath(), "mugen-vm-tests-" + Guid.NewGuid().ToString("N"));

    static Harness()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataRoot);
        Environment.SetEnvironmentVariable("LOCALAPPDATA", DataRoot);
        Environment.SetEnvironmentVariable("NDIGUIMODE", "FALSE");
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(DataRoot, true); } catch (IOException) { } };
    }

    public readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mugen-vm-" + Guid.NewGuid().ToString("N"))).FullName;
    public readonly IUnityContainer Services;
    public readonly Dispatcher Messages = new Dispatcher();

    public Harness()
    {
        // Each harness starts with no recorder, tracking, settings or zarf copies.
        string ndi = Path.Combine(DataRoot, "Cyletec", "NDI");
        foreach (var folder in new[] { "Tracking", "zarf" }.Select(f => Path.Combine(ndi, f)).Where(Directory.Exists))
        {
            Directory.Delete(folder, true);
        }
        foreach (var file in new[] { "recorder.xml", "settings.json" }.Select(f => Path.Combine(ndi, f)))
        {
            File.Delete(file);
        }

        var c = new UnityContainer();
        c.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
        c.RegisterType<ISpecialFolders, SpecialFolders>();
        c.RegisterType<IFileSystem, FileSystem>();
        c.UseSettings();
        c.RegisterType<TabMaker>(new ContainerControlledLifetimeManager());
        c.RegisterType<INDIComponentManager, NDIComponentManager>(new ContainerControlledLifetimeManager());
        c.RegisterType<IApplicationContext, ApplicationContext>(new ContainerControlledLifetimeManager());
        c.RegisterType<ISessionManager, SessionManager>(new ContainerControlledLifetimeManager());
        c.RegisterType<IStartupNotifications, StartupNotifications>(new ContainerControlledLifetimeManager());
        c.RegisterInstance<IMessageDispatcher>(Messages);
        c.RegisterType<IViewModelFactory, ViewModelFactory>(new ContainerControlledLifetimeManager());
        c.RegisterType<IPopupManager, PopupManager>(new ContainerControlledLifetimeManager());
        c.RegisterInstance(MouseService.None);
        c.RegisterType<IMugenStateMachine, MugenStateMachine>(new ContainerControlledLifetimeManager());
        c.RegisterType<WizardFlows>(new ContainerControlledLifetimeManager());
        c.RegisterFactory<IAuthenticationService>(x => x.Resolve<Authentication>());
        c.RegisterInstance<IPinService>(new PinList());
        c.RegisterType<IACManager, ACManager>();
        c.RegisterType<ISession, Session>();
        c.Resolve<TabMaker>().ImportModules();
        Services = c;
        Services.Resolve<IApplicationContext>().Settings.AddOrUpdateSetting("ShowTelemetryOptInScreen", false.ToString());
        Services.Resolve<IApplicationContext>().Settings.AddOrUpdateSetting("ShowAppSettingsAtFirstRun", false.ToString());
        Services.Resolve<ICacheManager>().CacheLocation = P("cache");
    }

    public void Dispose()
    {
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }

    public string P(params string[] parts) => Path.Combine(new[] { Root }.Concat(parts).ToArray());

    /// <summary>
    /// Signs in to the offline server: the manifest in the package cache, written here from the
    /// cached packages.
    /// </summary>
    public async Task SignInOfflineAsync()
    {
        File.WriteAllText(P("cache", "manifest.xml"), new LocalManifestGenerator(P("cache"), "en_US").Generate());
        var auth = Services.Resolve<Authentication>();
        auth.Popup.SelectedServer = ServerConfiguration.Offline;
        var shown = Services.Resolve<IPopupManager>().Show(auth.Popup);
        await auth.Popup.ConnectAsync(true);
        await shown;
        Services.Resolve<ISessionManager>().Current = auth.Popup.Session;
    }

    /// <summary>
    /// A package in the cache whose install copies its payload into its install directory; a
    /// package with no compatibilities is an SDK.
    /// </summary>
    public string Package(string name, string version, string compatibleWith = null)
    {
        string dir = P("src", name + "-" + version);
        Series1Zarf.CreateNewZarfOutlineOnFileSystem(dir);
        File.Delete(Path.Combine(dir, "deploy-bin", "replace_me.txt"));
        File.WriteAllText(Path.Combine(dir, "deploy-bin", "tool.txt"), name + " " + version);

        string meta = Path.Combine(dir, "ndi-metadata.json");
        var jm = JObject.Parse(File.ReadAllText(meta));
        jm["about"]["family"]["key"] = name;
        jm["about"]["family"]["department"] = "Tests";
        jm["about"]["release"]["version"] = version;
        jm["about"]["release"]["name"] = new JObject { ["en"] = name };
        if (compatibleWith != null)
        {
            jm["about"]["release"]["compatibilities"] = JArray.Parse("[{ 'family': { 'key': '" + compatibleWith + "', 'department': 'Tests' }, 'versions': [ { 'version': '>=1.0.0' } ] }]");
        }
        File.WriteAllText(meta, jm.ToString());

        string insns = Path.Combine(dir, "deploy-logic", "ndi-instructions.json");
        var ji = JObject.Parse(File.ReadAllText(insns));
        ji["installDirectory"] = name;
        ji["install"]["commandList"] = JArray.Parse("[{ 'handler': 'Internal-Parser', 'cmdSpecifier': 'replacementCopy', 'cmdArgs': ['{fulldir-deploy-bin}', '{release-installdir}'] }]");
        ji["uninstall"]["commandList"] = JArray.Parse("[{ 'handler': 'Internal-Parser', 'cmdSpecifier': 'uninstallCopiedFiles', 'cmdArgs': [] }]");
        File.WriteAllText(insns, ji.ToString());

        string zarf = P("cache", name + "-" + version + ".zarf");
        Directory.CreateDirectory(P("cache"));
        Series1Zarf.CreateNewZarfFromExistingDirectory(zarf, dir, false);
        return zarf;
    }

    /// <summary>The command-line dispatcher's rules: answers Yes/OK, or the interceptor registered for the id.</summary>
    public class Dispatcher : IMessageDispatcher
    {
        public readonly List<string> Shown = new List<string>();
        readonly Dictionary<int, Func<string, PopupResult>> interceptors = new Dictionary<int, Func<string, PopupResult>>();

        public Task<PopupResult> Show(string title, string message, PopupButtons buttons, PopupIcon icon, int id = 0)
        {
            Shown.Add(message);
            if (id != 0 && interceptors.TryGetValue(id, out var interceptor))
            {
                return Task.FromResult(interceptor(message));
            }
            return Task.FromResult(buttons == PopupButtons.YesNo ? PopupResult.Yes : PopupResult.OK);
        }
        public Task<PopupResult> ShowError(string message, int id = 0) => Show(null, message, PopupButtons.OK, PopupIcon.Error, id);
        public Task<PopupResult> ShowError(Exception ex, int id = 0) => Show(null, ex.Message, PopupButtons.OK, PopupIcon.Error, id);
        public Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, PopupButtons buttons, PopupIcon icon) => Show(title, message, buttons, icon);
        public Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, IEnumerable<PopupButton> buttons, PopupIcon icon) => Show(title, message, PopupButtons.OK, icon);
        public Task<string> GetDirectoryAsync() => Task.FromResult(string.Empty);
        public void Log(string message) { }
        public void RegisterInterceptor(int id, Func<string, PopupResult> action) => interceptors[id] = action;
    }

    /// <summary>Pins kept in memory.</summary>
    public class PinList : IPinService
    {
        readonly Cyletec.NDI.UI.NDIObservableCollection<Pin> pins = new Cyletec.NDI.UI.NDIObservableCollection<Pin>();
        public PinList() { Pins = new Cyletec.NDI.UI.NDIReadOnlyObservableCollection<Pin>(pins); }
        public Cyletec.NDI.UI.NDIReadOnlyObservableCollection<Pin> Pins { get; }
        public void Pin(Pin pin) => pins.Add(pin);
        public void Unpin(Pin pin) => pins.Remove(pin);
        public void UnpinAll() => pins.Clear();
        public void UnpinInvalidPins() { }
        public Task LaunchPinAsync(Pin pin) => Task.CompletedTask;
    }
}
