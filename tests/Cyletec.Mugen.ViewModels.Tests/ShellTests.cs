using System.Linq;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.UI.Pinning;
using Cyletec.NDI.UI.Resources;
using Unity;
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
            Assert.Equal(new[] { "InstallerModule", "InstallerTabModule", "UpdateTabModule" }, tabMaker.Modules.Select(m => m.GetType().Name));

            var tab = tabMaker.CreateTabs().Single();
            Assert.IsType<InstallerTabModule>(tab.Module);
            Assert.IsType<InstallOptionsViewModel>(tab.EntryStep);
            Assert.Equal(new[] { "NewEnvironmentFlow", "NewMegaZarfFlow" }, h.Services.Resolve<WizardFlows>().All.Select(f => f.Name));

            var environment = h.Services.Resolve<IEnvironmentService>().CreateEnvironment();
            environment.Name = "Env1";
            environment.Root = h.P("envs");
            h.Services.Resolve<IRecorder>().RecordEnvironment(environment);
            var list = Assert.IsType<SelectEnvironmentControlViewModel>(tab.EntryStep);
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
            stateMachine.Initialize(main);
            Assert.IsType<TabItemViewModel>(main.Items.Single());

            var pins = h.Services.Resolve<IPinService>();
            var pin = new Pin { LaunchType = "DashboardItem", Data = "x" };
            pins.Pin(pin);
            await stateMachine.StartOver();
            Assert.Equal(2, main.Items.Count);
            Assert.Equal(1, main.Items.OfType<FavoritesViewModel>().Single().Index);
            pins.Unpin(pin);
            Assert.IsType<TabItemViewModel>(main.Items.Single());

            main.Items.Single().Index = 4;
            Assert.IsType<InstallOptionsViewModel>(await main.Navigate(main.Tabs.Single()));
            Assert.Equal(4, h.Services.Resolve<IApplicationContext>().Settings.GetSettingValue("InstallerTabModule_Index", 0));
            main.Items.Single().Index = 0;
            await stateMachine.StartOver();
            Assert.Equal(4, main.Items.Single().Index);
        }
    }

    [Fact]
    public async Task Settings_ValidatesEveryPageBeforeSavingAny()
    {
        using (var h = new Harness())
        {
            var installer = new InstallerSettingsViewModel(h.Services.Resolve<ICacheManager>());
            var other = new Page();
            var settings = new SettingsControlViewModel(new IMugenTabModuleSettings[] { other, installer });
            settings.InitializeSettingsPanels();
            var result = h.Services.Resolve<IPopupManager>().Show(settings);
            Assert.Equal(h.P("cache"), installer.CacheLocation);

            installer.CacheLocation = "relative";
            settings.SaveSettings.Execute(null);
            Assert.Equal(Localization.InstallerViewModel_CacheInvalidOrNotProvided, installer.Error);
            Assert.Equal(0, other.Saved);
            Assert.True(settings.IsVisible);

            installer.CacheLocation = h.P("cache2");
            settings.SaveSettings.Execute(null);
            Assert.Equal(PopupResult.OK, await result);
            Assert.Equal(1, other.Saved);
            Assert.Equal(h.P("cache2"), h.Services.Resolve<ICacheManager>().CacheLocation);
        }
    }

    class Page : IMugenTabModuleSettings
    {
        public int Saved;
        public void SetFocusRequestSuccessful() { }
        public bool FocusRequested => false;
        public void Unload() { }
        public void Load() { }
        public Task<bool> ValidateModuleSettings() => Task.FromResult(true);
        public void SaveModuleSettings() => Saved++;
        public bool IsEnabled => true;
        public string ToolTip => null;
        public string Header => "Page";
    }

    [Fact]
    public async Task MessageDispatcher_AnswerIsThePressedButton_OrTheInterceptorsForItsId()
    {
        var popups = new PopupManager(new UnityContainer());
        var dispatcher = new DefaultMessageDispatcher(popups);

        var answer = dispatcher.Show("Title", "Delete?", PopupButtons.YesNo, PopupIcon.Question, 7);
        var popup = popups.Popups.Single();
        Assert.Equal(new[] { Labels.Yes, Labels.No }, popup.Buttons.Select(b => b.Text));
        popup.Buttons.Single(b => b.Text == Labels.No).Command.Execute(null);
        Assert.Equal(PopupResult.No, await answer);
        Assert.Empty(popups.Popups);

        dispatcher.RegisterInterceptor(7, message => message == "Delete?" ? PopupResult.Yes : PopupResult.Cancel);
        Assert.Equal(PopupResult.Yes, await dispatcher.Show("Title", "Delete?", PopupButtons.YesNo, PopupIcon.Question, 7));
        Assert.Empty(popups.Popups);
    }
}
