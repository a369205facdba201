using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.NDI.Runtime;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.UI.Pinning;
using Unity;
using Unity.Lifetime;
using Xunit;

/// <summary>
/// The test classes that use the NDI data folder (recorder, settings, log) and the program's
/// statics run one after another, sharing it.
/// </summary>
[CollectionDefinition("NDI data")]
public class NdiData : ICollectionFixture<NdiDataFolder> { }

/// <summary>
/// The program's container with the NDI data folder (recorder, settings, cache, tracking) in a temp
/// folder, a package cache of local zarfs, and the command-line flag.
/// </summary>
public sealed class Harness : IDisposable
{
    public readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mugen-vm-" + Guid.NewGuid().ToString("N"))).FullName;
    public readonly IUnityContainer Services;
    public readonly Dispatcher Messages = new Dispatcher();

    public Harness()
    {
        // Each harness starts with no recorder, tracking, settings or zarf copies.
        NdiDataFolder.ClearEnvironments();
        File.Delete(Path.Combine(NdiDataFolder.Folder, "Cyletec", "NDI", "settings.json"));

        // The container of the program's root (004 Bootstrapper, as NDICmd builds it), with what these view
        // models need of the desktop program's additions: the state machine (registered as 008 GlobalAppState
        // does), one sign-in service for the window and the steps, and pins (kept in memory here).
        var c = Bootstrapper.ConfigureUnity(null, MouseService.None);
        c.RegisterType<IMugenStateMachine, MugenStateMachine>(new ContainerControlledLifetimeManager());
        c.RegisterType<Authentication>(new ContainerControlledLifetimeManager());
        c.RegisterFactory<IAuthenticationService>(x => x.Resolve<Authentication>());
        c.RegisterInstance<IPinService>(new PinList());
        c.RegisterInstance<IMessageDispatcher>(Messages);
        Services = c.UseModules();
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
    /// Signs in to the offline server: the manifest in the package cache.
    /// </summary>
    public async Task SignInOfflineAsync()
    {
        var auth = Services.Resolve<Authentication>();
        auth.Popup.SelectedServer = ServerConfiguration.Offline;
        var shown = Services.Resolve<IPopupManager>().Show(auth.Popup);
        await auth.Popup.ConnectAsync(true);
        await shown;
        Services.Resolve<ISessionManager>().Current = auth.Popup.Session;
    }

    /// <summary>
    /// A package in the cache (OfflineCache.Package); a package with no compatibilities is an SDK.
    /// </summary>
    public string Package(string name, string version, string compatibleWith = null) => OfflineCache.Package(P("cache"), name, version, compatibleWith);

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
