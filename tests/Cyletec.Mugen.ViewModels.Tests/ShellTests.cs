/*
 * Drives the desktop program's parts around the wizard through the Harness container. It covers
 * how modules make tabs and which entry step a tab reports, how the main window's tiles follow the
 * pins and keep their order in the settings, and how the updates page waits for sign-in. It also
 * covers how the settings popup validates and persists the cache folder for a fresh container, and
 * how DefaultMessageDispatcher turns a button press or an interceptor into a PopupResult.
 */
using System.Linq;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.NDI.Infrastructure.Events;
using Cyletec.NDI.Runtime;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.UI.Pinning;
using Cyletec.NDI.UI.Resources;
using Prism.Events;
using Unity;
using Unity.Resolution;
using Xunit;

/// <summary>
/// The parts of the desktop program around the wizard: the tabs the modules make, the main
/// window's tiles, the settings popup and the popup results.
/// </summary>
[Collection("NDI data")]
public class ShellTests
{
    [Fact]
    public void TabMaker_ImportsModulesInOrder_InstallerTabOpensOnTheEnvironmentListOnceOneIsRecorded()
    {
        using (var h = new Harness())
        {
            var tabMaker = h.Services.Resolve<TabMaker>();
            // Three modules load in this order, yet CreateTabs yields a single tab, and that tab
            // belongs to InstallerTabModule.
            Assert.Equal(new[] { "InstallerModule", "InstallerTabModule", "UpdateTabModule" }, tabMaker.Modules.Select(m => m.GetType().Name));

            var tab = tabMaker.CreateTabs().Single();
            Assert.IsType<InstallerTabModule>(tab.Module);
            Assert.IsType<InstallOptionsViewModel>(tab.EntryStep);
            Assert.Equal(new[] { "NewEnvironmentFlow", "NewMegaZarfFlow" }, h.Services.Resolve<WizardFlows>().All.Select(f => f.Name));

            var environment = h.Services.Resolve<IEnvironmentService>().CreateEnvironment();
            environment.Name = "Env1";
            environment.Root = h.P("envs");
            h.Services.Resolve<IRecorder>().RecordEnvironment(environment);
            // The same tab object now reports a different entry step, so EntryStep reflects the
            // recorder's contents each time it is read.
            var list = Assert.IsType<SelectEnvironmentControlViewModel>(tab.EntryStep);
            // Entering the step with Next comes before reading Environments, which then lists the
            // one recorded environment.
            list.OnNodeEntered(WizardDirection.Next);
            Assert.Equal("Env1", list.Environments.Single().Name);
        }
    }

    [Fact]
    public async Task MainWindow_FavoritesTileFollowsThePins_TileOrderIsKeptInTheSettings()
    {
        using (var h = new Harness())
        {
            var main = h.Services.Resolve<MainWindowViewModel>();
            main.Tabs = h.Services.Resolve<TabMaker>().CreateTabs();
            var stateMachine = (MugenStateMachine)h.Services.Resolve<IMugenStateMachine>();
            // Before any pin exists, the main window holds only the installer tab's tile.
            stateMachine.Initialize(main);
            Assert.IsType<TabItemViewModel>(main.Items.Single());

            var pins = h.Services.Resolve<IPinService>();
            var pin = new Pin { LaunchType = "DashboardItem", Data = "x" };
            pins.Pin(pin);
            // StartOver rebuilds the items; with one pin the favorites tile is added after the tab
            // tile, at Index 1.
            await stateMachine.StartOver();
            Assert.Equal(2, main.Items.Count);
            Assert.Equal(1, main.Items.OfType<FavoritesViewModel>().Single().Index);
            pins.Unpin(pin);
            // Unpinning removes the favorites tile at once, without another StartOver, so the
            // tiles track the pin collection directly.
            Assert.IsType<TabItemViewModel>(main.Items.Single());

            main.Items.Single().Index = 4;
            // Navigating to the tab is what stores its tile index, under the module type's name
            // followed by "_Index".
            Assert.IsType<InstallOptionsViewModel>(await main.Navigate(main.Tabs.Single()));
            Assert.Equal(4, h.Services.Resolve<IApplicationContext>().Settings.GetSettingValue("InstallerTabModule_Index", 0));
            // Setting the index back to 0 without navigating is not saved, so StartOver restores
            // the stored 4.
            main.Items.Single().Index = 0;
            await stateMachine.StartOver();
            Assert.Equal(4, main.Items.Single().Index);
        }
    }

    [Fact]
    public async Task UpdatesPage_LoadedWhileSigningIn_BuildsItsListOnceConnected()
    {
        using (var h = new Harness())
        {
            h.Package("Sdk", "1.0.0");
            var signingIn = new SigningIn();
            // ParameterOverride replaces the constructor parameter named authentication with the
            // stub, so Load runs while the page's sign-in still reports connecting.
            var updates = h.Services.Resolve<UpdateSettingsViewModel>(new ParameterOverride("authentication", signingIn));
            updates.Load();
            await h.SignInOfflineAsync();

            // The page makes its installer engine once connected; the cache has no components.
            signingIn.Connect();
            Assert.Empty(updates.InstallationFamilies);
            // An empty family list still passes validation.
            Assert.True(await updates.ValidateModuleSettings());
            updates.Unload();
        }
    }

    /// <summary>A sign-in still connecting, until Connect.</summary>
    class SigningIn : IAuthenticationService
    {
        public event System.Action<bool> ConnectionChanged;
        public bool IsConnected { get; private set; }
        public bool IsConnecting => !IsConnected;
        public AuthenticationPopup Popup => null;
        public Task<bool> EnsureAsync(bool showBusyPopup = false, bool skipReconnect = false) => Task.FromResult(IsConnected);
        public void Disconnect(bool keepSessionAlive = false) { }
        public Task SignOut(bool force = false) => Task.CompletedTask;
        /// <summary>
        /// Connect flips IsConnected and raises ConnectionChanged(true), the signal the page gets
        /// once connected; until then IsConnecting is true and EnsureAsync answers false without
        /// connecting.
        /// </summary>
        public void Connect() { IsConnected = true; ConnectionChanged?.Invoke(true); }
    }

    [Fact]
    public void Settings_SavedCacheFolderIsReadAtTheNextStart_RelativeFolderIsRefused()
    {
        using (var h = new Harness())
        {
            // The window's Settings menu item opens the dialog over the current step.
            ((MugenStateMachine)h.Services.Resolve<IMugenStateMachine>()).Initialize(h.Services.Resolve<TabMaker>().CreateTabs().Single().EntryStep);
            // The settings command adds a SettingsControlViewModel to the popup manager, where the
            // next line finds it.
            h.Services.Resolve<ApplicationViewModel>().SettingsCommand.Execute(null);
            var settings = h.Services.Resolve<IPopupManager>().Popups.OfType<SettingsControlViewModel>().Single();
            var installer = settings.ModuleSettingsTabs.OfType<InstallerSettingsViewModel>().Single();
            // The installer tab starts from the cache folder the Harness gave ICacheManager.
            Assert.Equal(h.P("cache"), installer.CacheLocation);

            installer.CacheLocation = "relative";
            settings.SaveSettings.Execute(null);
            // A relative folder is refused: Error holds the localized message and the popup stays
            // open.
            Assert.Equal(Localization.InstallerViewModel_CacheInvalidOrNotProvided, installer.Error);
            Assert.True(settings.IsVisible);

            installer.CacheLocation = h.P("cache2");
            installer.KeepFilesInCache = false;
            settings.SaveSettings.Execute(null);
            // An absolute folder saves and closes the popup.
            Assert.False(settings.IsVisible);

            // The settings are written on exit; the next start's installer state reads them.
            h.Services.Resolve<IEventAggregator>().GetEvent<ApplicationExitEvent>().Publish();
            // A new container from Bootstrapper shares no objects with the harness, so these
            // values can reach it only through the settings file written on ApplicationExitEvent.
            var next = new InstallerState(Bootstrapper.ConfigureUnity(null, MouseService.None).Resolve<IMugenSettings>());
            Assert.Equal(h.P("cache2"), next.CacheLocation);
            Assert.False(next.KeepFilesInCache);
        }
    }

    [Fact]
    public async Task MessageDispatcher_AnswerIsThePressedButton_OrTheInterceptorsForItsId()
    {
        // Builds a bare PopupManager and dispatcher without the Harness, so no NDI data folder is
        // involved.
        var popups = new PopupManager(new UnityContainer());
        var dispatcher = new DefaultMessageDispatcher(popups);

        // The returned task stays pending until a button of the shown popup is pressed.
        var answer = dispatcher.Show("Title", "Delete?", PopupButtons.YesNo, PopupIcon.Question, 7);
        var popup = popups.Popups.Single();
        Assert.Equal(new[] { Labels.Yes, Labels.No }, popup.Buttons.Select(b => b.Text));
        // Pressing No completes the task with PopupResult.No and removes the popup.
        popup.Buttons.Single(b => b.Text == Labels.No).Command.Execute(null);
        Assert.Equal(PopupResult.No, await answer);
        Assert.Empty(popups.Popups);

        dispatcher.RegisterInterceptor(7, message => message == "Delete?" ? PopupResult.Yes : PopupResult.Cancel);
        // With an interceptor registered for id 7, the answer comes from the interceptor's reading
        // of the message, and no popup is shown.
        Assert.Equal(PopupResult.Yes, await dispatcher.Show("Title", "Delete?", PopupButtons.YesNo, PopupIcon.Question, 7));
        Assert.Empty(popups.Popups);
    }
}
