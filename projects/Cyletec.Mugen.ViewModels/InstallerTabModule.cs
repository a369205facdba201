/*
 * Plugs the installer tab into the host application through the Unity container. The constructor
 * registers view templates, a settings page, cleanup tasks, view models and two named wizard
 * flows, and it resolves the factory, application context, recorder and installer state that are
 * kept for later calls. CreateTabContent chooses the first wizard node from whether the recorder
 * lists any environments. StartOnNode chooses one from two application settings.
 */
using System;
using System.Linq;
using Prism.Mvvm;
using Cyletec.NDI.Core.AddIns.Dashboard;
using Cyletec.NDI.UI;
using Unity;
using Unity.Lifetime;

namespace Cyletec.Mugen
{
  public class InstallerTabModule : IMugenTabModule, IDisposable
  {
    /// <summary>
    /// Resolved in the constructor after all registrations; CreateTabContent hands it to the
    /// install-options node as a named parameter.
    /// </summary>
    private IInstallerState InstallerState
    { get; set; }
    /// <summary>
    /// Only StartOnNode reads it, to check the login-mode settings.
    /// </summary>
    private IApplicationContext AppState
    { get; set; }
    /// <summary>
    /// Its environment list decides which node CreateTabContent builds.
    /// </summary>
    private readonly IRecorder _recorder;
    /// <summary>
    /// Builds every wizard node the tab returns.
    /// </summary>
    private readonly IViewModelFactory _viewModelFactory;

    public string Description => Localization.InstallerDesktopView_InstallerTabDescription;

    public string Header => Localization.InstallerDesktopView_InstallerTabHeader;

    public string TabIconPath => "m 185.98437,123.02735 4.25391,0 c 2.43749,-1e-5 4.07811,-0.50391 4.92188,-1.51172 0.84373,-1.00782 1.2656,-3.1875 1.26562,-6.53906 l 0,-7.20704 c -2e-5,-3.84373 0.5742,-6.56248 1.72266,-8.15625 1.14842,-1.59373 3.18748,-2.63669 6.11718,-3.1289 -2.95314,-0.44529 -5.00392,-1.4531 -6.15234,-3.02344 -1.12502,-1.57029 -1.68752,-4.28903 -1.6875,-8.15625 l 0,-7.34766 c -2e-5,-3.30464 -0.42189,-5.46089 -1.26562,-6.46875 -0.82033,-1.00776 -2.46095,-1.51167 -4.92188,-1.51171 l -4.25391,0 0,-6.67969 5.27344,0 c 5.81249,5e-5 9.69139,0.86724 11.63672,2.60156 1.96873,1.71099 2.9531,5.1563 2.95313,10.33594 l 0,7.55859 c -3e-5,3.53909 0.63278,5.98831 1.89843,7.34766 1.28904,1.33596 3.58591,2.00393 6.89063,2.0039 l 2.17969,0 0,6.71485 -2.17969,0 c -3.30472,2e-5 -5.60159,0.6797 -6.89063,2.03906 -1.26565,1.35939 -1.89846,3.79689 -1.89843,7.3125 l 0,7.55859 c -3e-5,5.17969 -0.9844,8.63672 -2.95313,10.3711 -1.94533,1.73439 -5.82423,2.60159 -11.63672,2.60159 l -5.27344,0 0,-6.71487 m -55.93359,0 0,6.71487 -5.27344,0 c -5.83596,0 -9.75002,-0.8672 -11.74218,-2.60159 -1.96877,-1.73438 -2.95315,-5.19141 -2.95313,-10.3711 l 0,-7.55859 c -2e-5,-3.53905 -0.63283,-5.97655 -1.89844,-7.3125 -1.2422,-1.35936 -3.50391,-2.03904 -6.78515,-2.03906 l -2.17969,0 0,-6.71485 2.17969,0 c 3.28124,3e-5 5.54295,-0.66794 6.78515,-2.0039 1.26561,-1.33591 1.89842,-3.78513 1.89844,-7.34766 l 0,-7.55859 c -2e-5,-5.17964 0.98436,-8.62495 2.95313,-10.33594 1.99216,-1.73432 5.90622,-2.60151 11.74218,-2.60156 l 5.27344,0 0,6.67969 -4.32422,0 c -2.43753,4e-5 -4.06643,0.49223 -4.88672,1.47656 -0.82034,0.98442 -1.23049,3.15238 -1.23046,6.5039 l 0,7.34766 c -3e-5,3.86722 -0.57425,6.58596 -1.72266,8.15625 -1.14846,1.57034 -3.19924,2.57815 -6.15234,3.02344 2.9531,0.49221 5.00388,1.53517 6.15234,3.1289 1.14841,1.59377 1.72263,4.31252 1.72266,8.15625 l 0,7.20704 c -3e-5,3.37499 0.41012,5.55468 1.23046,6.53906 0.82029,1.00781 2.44919,1.51171 4.88672,1.51172 l 4.32422,0 M 46,0 c -3.324,0 -6,2.676 -6,6 l 0,168.00002 c 0,3.324 2.676,6 6,6 l 228,0 c 3.324,0 6,-2.676 6,-6 l 0,-168.00002 c 0,-3.324 -2.676,-6 -6,-6 z m 187,7 5,0 c 1.108,0 2,0.892 2,2 l 0,5 c 0,1.108 -0.892,2 -2,2 l -5,0 c -1.108,0 -2,-0.892 -2,-2 l 0,-5 c 0,-1.108 0.892,-2 2,-2 z m 16,0 5,0 c 1.108,0 2,0.892 2,2 l 0,5 c 0,1.108 -0.892,2 -2,2 l -5,0 c -1.108,0 -2,-0.892 -2,-2 l 0,-5 c 0,-1.108 0.892,-2 2,-2 z m 16,0 5,0 c 1.108,0 2,0.892 2,2 l 0,5 c 0,1.108 -0.892,2 -2,2 l -5,0 c -1.108,0 -2,-0.892 -2,-2 l 0,-5 c 0,-1.108 0.892,-2 2,-2 z m -211,16 212,0 c 2.216,0 4,1.784 4,4 l 0,139.00002 c 0,2.216 -1.784,4 -4,4 l -212,0 c -2.216,0 -4,-1.784 -4,-4 l 0,-139.00002 c 0,-2.216 1.784,-4 4,-4 z";

    public uint TabPreferredOrder => 1;

    public InstallerTabModule(IUnityContainer unityContainer)
    {
      _viewModelFactory = unityContainer.Resolve<IViewModelFactory>();
      RegisterDialogs();
      // Pairs the settings view model with a view type name given as a string, the same way
      // RegisterDialogs does for popups.
      ViewTemplates.RegisterTemplate(typeof(InstallerSettingsViewModel), "Cyletec.Mugen.Views.InstallerSettingsControl");

      // Named registrations let several implementations of one interface sit side by side in
      // Unity; the two cleanup tasks use distinct names, so the second does not replace the first.
      unityContainer.RegisterType<IMugenTabModuleSettings, InstallerSettingsViewModel>("InstallerSettings");
      unityContainer.RegisterType<ICleanupServiceTask, RecorderCleanup>("recorderCleanup");
      unityContainer.RegisterType<ICleanupServiceTask, CacheCleanup>("cacheCleanup");

      this.AppState = unityContainer.Resolve<IApplicationContext>();
      this._recorder = unityContainer.Resolve<IRecorder>();
      // Types registered without a lifetime manager get a new instance on each resolve;
      // ApplicationViewModel and Authentication use ContainerControlledLifetimeManager, so each is
      // created once and then shared by everything resolved from this container.
      unityContainer
          .RegisterType<MainWindowViewModel>()
          .RegisterType<AboutViewModel>()
          .RegisterType<DiagnosticsViewModel>()
          .RegisterType<ApplicationViewModel>(new ContainerControlledLifetimeManager())
          .RegisterType<EnvironmentInfoViewModel>()
          .RegisterType<FavoritesViewModel>()
          .RegisterType<Authentication>(new ContainerControlledLifetimeManager())
          .RegisterType<IDiagnostics, AllEnvironmentsDiagnostics>("EnvironmentDiagnostics")
          .RegisterType<IDashboardLauncher, InstallReleaseDashboardLauncher>("RegisterDashboardInstallSoftware")
        // InstallReleasesControlViewModel is shared between Selecting an Environment and Starting from zero.
          .RegisterType<InstallReleasesControlViewModel>();

      // Resolved only after the registrations above have been made on the container.
      InstallerState = unityContainer.Resolve<IInstallerState>();

      // Both flows below are added to this resolved object under their Name values.
      var wizardFlows = unityContainer.Resolve<WizardFlows>();

      // New Environment WizardFlow
       WizardFlow NewEnvironmentFlow = new WizardFlow()
        {
            Tuple.Create("Labels_DefineNewEnvironment", typeof(NewEnvironmentControlViewModel)),
            Tuple.Create("Labels_SDKVersion", typeof(DocumentationLanguageViewModel)),
            Tuple.Create("Labels_SDKVersion", typeof(SDKVersionViewModel)),
            Tuple.Create("Labels_ChooseLocation", typeof(EnvironmentNameViewModel)),
            Tuple.Create("Labels_ConfigureEnvironment", typeof(BundleSelectionViewModel)),
            Tuple.Create("Labels_ConfigureEnvironment", typeof(AdvancedSelectionViewModel)),
            Tuple.Create("Labels_ConfigureEnvironment", typeof(SummaryViewModel)),
            Tuple.Create("Labels_InstallPackages", typeof(InstallReleasesControlViewModel))
        };
      // Each entry pairs a label key with the view model type for a step, added in list order;
      // several steps can share one label, e.g. three consecutive entries under
      // Labels_ConfigureEnvironment.
      NewEnvironmentFlow.Name = "NewEnvironmentFlow";
      wizardFlows.AddFlow(NewEnvironmentFlow);

      // Starts with a FileExportViewModel step and leaves out the documentation-language and
      // environment-name steps; from SDKVersionViewModel onward it has the same types as the first
      // flow.
      WizardFlow NewMegaZarfInstallFlow = new WizardFlow()
      {
          Tuple.Create("Labels_ChooseLocation", typeof(FileExportViewModel)),
          Tuple.Create("Labels_DefineNewEnvironment", typeof(NewEnvironmentControlViewModel)),
          Tuple.Create("Labels_SDKVersion", typeof(SDKVersionViewModel)),
          Tuple.Create("Labels_ConfigureEnvironment", typeof(BundleSelectionViewModel)),
          Tuple.Create("Labels_ConfigureEnvironment", typeof(AdvancedSelectionViewModel)),
          Tuple.Create("Labels_ConfigureEnvironment", typeof(SummaryViewModel)),
          Tuple.Create("Labels_InstallPackages", typeof(InstallReleasesControlViewModel))
      };
      // The flow is registered under this string, which differs from the variable name.
      NewMegaZarfInstallFlow.Name = "NewMegaZarfFlow";
      wizardFlows.AddFlow(NewMegaZarfInstallFlow);
    }

      #region Dialogs


      /// <summary>
      /// Maps each dialog or popup view model type to a view type name written as a string; called
      /// from the constructor.
      /// </summary>
      private void RegisterDialogs()
      {
          ViewTemplates.RegisterTemplate(typeof(AboutViewModel), "Cyletec.Mugen.Views.AboutControl");
          ViewTemplates.RegisterTemplate(typeof(SettingsControlViewModel), "Cyletec.Mugen.Views.SettingsControl");
          ViewTemplates.RegisterTemplate(typeof(AuthenticationPopup), "Cyletec.Mugen.Views.AuthenticationControl");
          ViewTemplates.RegisterTemplate(typeof(BundleDetailsPopup), "Cyletec.Mugen.controlvms.BundleDetailsControl");
          ViewTemplates.RegisterTemplate(typeof(DisplayBundleConflictsPopup), "Cyletec.Mugen.Views.DisplayBundleConflictsView");
          ViewTemplates.RegisterTemplate(typeof(UpdateEnvironmentPopup), "Cyletec.Mugen.UpdateEnvironmentView");
          ViewTemplates.RegisterTemplate(typeof(LeaveFeedbackPopup), "Cyletec.Mugen.Views.LeaveFeedbackView");
          ViewTemplates.RegisterTemplate(typeof(DiagnosticsViewModel), "Cyletec.Mugen.Views.EnvironmentDiagnosticsView");
          ViewTemplates.RegisterTemplate(typeof(MasterablePopup), "Cyletec.Mugen.Views.MasterableView");
          ViewTemplates.RegisterTemplate(typeof(UnsafePackageWarningPopup), "Cyletec.Mugen.Views.UnsafePackageWarningControl");
      }
    #endregion
    #region IDisposable

    public void Dispose()
    {
    }

    #endregion

    #region IMugenTabModule

    /// <summary>
    /// Picks the tab's first node from the recorder's environments at the time of the call.
    /// </summary>
    public StateMachineViewModelBase CreateTabContent()
    {
      // True as soon as at least one environment is listed, which leads to the
      // environment-selection node.
      if (_recorder.Environments.Any())
      {
        return _viewModelFactory.GetWizardNode<SelectEnvironmentControlViewModel>();
      }
      else
      {
        // With no environments, the resolved installer state goes to the install-options node as
        // the single parameter named "installerState".
        var param = new Tuple<string, object>[] {
          Tuple.Create<string, object>("installerState", InstallerState) };
        return _viewModelFactory.GetWizardNode<InstallOptionsViewModel>(param);
      }
    }

    /// <summary>
    /// Returns the node to start on, or null when neither setting below calls for one.
    /// </summary>
    public StateMachineViewModelBase StartOnNode()
    {
      // The setting is read with false as its fallback value, so login mode is on only when the
      // setting is present and true; this check comes first, so it wins over the file-install
      // setting.
      if (AppState.Settings.GetSettingValue<bool>(ConfigurationHelpers.LOGINMODE_SETTINGNAME, false))
      {
        // Login Mode starts on no installer node.
        return null;
      }
      
      // Only the presence of this setting is checked, not its value; when present, the tab starts
      // on the file-installation node.
      if (AppState.Settings.ContainsSetting(ConfigurationHelpers.LOGINMODE_MEGAZARFINSTALL))
      {
        return _viewModelFactory.GetWizardNode<FileInstallationViewModel>();
      }

      // With neither setting present, the result is null, as in login mode.
      return null;
    }
    #endregion
  }
}
