/*
 * Drives the environment dashboard. It lists the recorder's environments as view models, newest
 * use first, and runs a background upgrade check whose results fill UpgradeList. It also offers
 * per-environment actions: update, delete, manage, export, open folder and diagnostics. Update,
 * delete, manage and export share the _executingEnvironmentAction flag, so only one runs at a
 * time. Each of these four waits for the upgrade check to stop, which it requests through
 * _killUpgradeCheck, before it moves the parent wizard to another node. OnNodeEntered rebuilds the
 * list, subscribes to connection and property changes and starts a check. OnExitingNode undoes
 * those subscriptions and cancels the check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyletec.NDI.App.Utilities;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using Cyletec.Mugen.Extensions;

namespace Cyletec.Mugen
{
    public class SelectEnvironmentControlViewModel : InstallerWizardControlViewModelBase
    {
        /// <summary>
        /// Environments found to have an upgrade; cleared at the start of each check.
        /// </summary>
        private readonly NDISynchronizedObservableCollection<IEnvironmentInfo> _upgradeList;
        /// <summary>
        /// Environments still waiting in the current check; each one is removed once its own check
        /// ends, whatever the outcome.
        /// </summary>
        private readonly NDISynchronizedObservableCollection<IEnvironmentInfo> _checkingForUpgradeList;
        private ICommand _exportCommand;
        private ICommand _manageCommand;
        private ICommand _updateCommand;
        private ICommand _diagnosticsCommand;
        /// <summary>
        /// The latest CheckForUpgradesAsync task. Once set it is never reset to null, so waiting on
        /// it again after it has finished returns at once.
        /// </summary>
        private Task _upgradeRunningTask;
        /// <summary>
        /// While this is true, ManageDetails is running, and connection changes start no new
        /// upgrade check.
        /// </summary>
        private bool _managingSingleEnvironment;
        /// <summary>
        /// Polled by the check loop before each environment. Setting it stops the loop early, but
        /// the environment being checked still finishes.
        /// </summary>
        private bool _killUpgradeCheck;
        /// <summary>
        /// The busy flag for update, delete, manage and export. Each returns at once while it is
        /// set, and CanExecuteEnvironmentAction disables their commands.
        /// </summary>
        private volatile bool _executingEnvironmentAction;
        /// <summary>
        /// A re-entrancy guard for OnEnvironmentChanged.
        /// </summary>
        private bool _refreshing;
        /// <summary>
        /// A cached list that OnNodeEntered sets to null to force a rebuild.
        /// </summary>
        private IEnumerable<EnvironmentInfoViewModel> _environments;

        public override string ViewTypeName { get; } = "Cyletec.Mugen.Views.EnvironmentDashboardView";

        private readonly IInstallerState _InstallerState;
        private readonly IAuthenticationService Authentication;
        private readonly ISessionManager Session;
        private readonly IRecorder _recorder;

        public SelectEnvironmentControlViewModel(IInstallerState installerState, IAuthenticationService authentication, ISessionManager sessionManager, IRecorder recorder)
            : base(installerState)
        {
            _InstallerState = installerState;
            Authentication = authentication;
            Session = sessionManager;
            _recorder = recorder;
            _upgradeList = new NDISynchronizedObservableCollection<IEnvironmentInfo>();
            _checkingForUpgradeList = new NDISynchronizedObservableCollection<IEnvironmentInfo>();
        }

        public NDISynchronizedObservableCollection<IEnvironmentInfo> UpgradeList
        {
            get { return _upgradeList; }
        }

        public NDISynchronizedObservableCollection<IEnvironmentInfo> CheckingForUpgradeList
        {
            get { return _checkingForUpgradeList; }
        }

        public string UpgradeAvailableToolTip
        {
            get { return Localization.Messages_EnvironmentUpgradeAvailable; }
        }

        private ICommand _deleteEnvCommand;
        public ICommand DeleteEnvCommand
        {
            get
            {
                if (_deleteEnvCommand == null)
                {
                    // Delete, export, manage and update are gated by the busy flag; opening the
                    // folder is not.
                    _deleteEnvCommand = new RelayCommand<IEnvironmentInfo>(DeleteEnvironment, CanExecuteEnvironmentAction);
                }
                return _deleteEnvCommand;
            }
        }

        private ICommand _openLocationCommand;
        public ICommand OpenEnvRootCommand
        {
            get { return _openLocationCommand ?? (_openLocationCommand = new RelayCommand<IEnvironmentInfo>(OpenEnvRoot)); }
        }

        public ICommand ExportEnvironmentCommand
        {
            get { return _exportCommand ?? (_exportCommand = new RelayCommand<IEnvironmentInfo>(ExportEnvironment, CanExecuteEnvironmentAction)); }
        }

        public ICommand ManageCommand
        {
            get { return _manageCommand ?? (_manageCommand = new RelayCommand<IEnvironmentInfo>(ManageDetails, CanExecuteEnvironmentAction)); }
        }

        public ICommand UpdateEnvironmentCommand
        {
            get { return _updateCommand ?? (_updateCommand = new RelayCommand<IEnvironmentInfo>(UpdateEnvironment, CanExecuteEnvironmentAction)); }
        }

        public void OpenEnvRoot(IEnvironmentInfo environment)
        {
            if (environment == null)
            {
                return;
            }
            PopupManager.OpenEnvironmentPath(environment);
        }

        /// <summary>
        /// Waiting for the previous run sets the kill flag, so any earlier loop stops first; the
        /// flag is then cleared for this run. For example, with valid environments A, B and C, all
        /// three enter CheckingForUpgradeList. If A has an upgrade, it moves to UpgradeList. If the
        /// flag is set before B, the loop breaks and the final Clear removes B and C.
        /// </summary>
        public async Task CheckForUpgradesAsync()
        {
            await WaitForUpgradeCheckToFinishAsync();

            _killUpgradeCheck = false;

            UpgradeList.Clear();
            CheckingForUpgradeList.Clear();
            // If authentication is not ensured, both lists stay empty.
            if (await Authentication.EnsureAsync(false))
            {
                var environmentsToCheck = Environments.Where(e => e.IsValid).Select(e => e.Environment).ToList();
                CheckingForUpgradeList.AddRange(environmentsToCheck);

                foreach (IEnvironmentInfo environment in environmentsToCheck)
                {
                    if (_killUpgradeCheck)
                    {
                        break;
                    }
                    try
                    {
                        // Runs on the thread pool with a new engine for each environment. It looks
                        // the environment up by Id in that engine's context and gives false when
                        // the engine does not have it.
                        if (await Task.Run(() =>
                        {
                            IInstallerEngine engine = Session.Current.CreateInstallerEngine();
                            IEnvironmentInfo tempEnv = engine.ActiveContext.Environments[environment.Id];
                            if (tempEnv == null)
                            {
                                return false;
                            }

                            engine.SetEnvironment(tempEnv);

                            // True if any installed release's family reports an upgrade; null
                            // releases and null families are skipped.
                            return tempEnv.InstalledReleases.ToList().Any(r => r != null && r.Family != null && r.Family.IsUpgradeAvailable());
                        }))
                        {
                            UpgradeList.Add(environment);
                        }
                    }
                    catch (Exception) { }
                    finally
                    {
                        // Because the catch swallows exceptions, a failing environment simply
                        // stays out of UpgradeList, and this removal still runs.
                        CheckingForUpgradeList.Remove(environment);
                    }
                }
                // Removes environments left unchecked when the loop broke early.
                CheckingForUpgradeList.Clear();
            }
        }

        /// <summary>
        /// Sets the busy flag, stops the upgrade check, and re-resolves the environment by Id in a
        /// fresh engine. It then stores that engine in the installer state and moves to
        /// UpdateEnvironmentPopup. Exceptions are shown through ShowError, and the flag is cleared
        /// in all cases.
        /// </summary>
        public async void UpdateEnvironment(IEnvironmentInfo environment)
        {
            BusyPopup busyPopup = null;
            if (_executingEnvironmentAction)
            {
                return;
            }

            try
            {
                _executingEnvironmentAction = true;

                if (await Authentication.EnsureAsync(false))
                {
                    await WaitForUpgradeCheckToFinishAsync();

                    IInstallerEngine engine = Session.Current.CreateInstallerEngine();
                    // The original is kept so its name can go into the error if the lookup returns
                    // null.
                    IEnvironmentInfo tempEnv = environment;
                    environment = engine.ActiveContext.Environments[environment.Id];
                    // This comes before the null check, so a required client update returns
                    // quietly even when the environment was not found.
                    if (Session.Current.GetManifest().ClientUpdateRequired)
                    {
                        return;
                    }

                    if (environment == null)
                    {
                        throw new MugenException(string.Format(Localization.InstallerModel_InvalidOrEmpyEnvironmentName, tempEnv.Name));
                    }

                    _InstallerState.InstallerEngine = engine;
                    UpdateEnvironmentPopup nextNode = ViewModelFactory.GetWizardNode<UpdateEnvironmentPopup>(Tuple.Create("environment", (object)environment));

                    await ParentStateMachine.TryGoNextAsync(nextNode);
                }
            }
            catch (Exception ex)
            {
                await PopupManager.ShowError(ex);
            }
            finally
            {
                if (busyPopup != null)
                {
                    busyPopup.Close();
                }

                _executingEnvironmentAction = false;
            }
        }

        /// <summary>
        /// Remembers the selection, then drops the cache so Environments builds new view models.
        /// The selection is restored by Id against the new list, and the first (newest) entry is
        /// chosen when nothing matches.
        /// </summary>
        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);

            var selectedEnv = SelectedEnvironment;
            _environments = null;
            OnPropertyChanged("Environments");
            // Paired with the unsubscribe in OnExitingNode.
            Authentication.ConnectionChanged += OnAuthenticationChanged;

            if (Authentication.IsConnected)
            {
                _upgradeRunningTask = CheckForUpgradesAsync();
            }

            // Subscribes the same cached instances that OnExitingNode later unsubscribes.
            Environments.ForEach(e => e.PropertyChanged += OnEnvironmentChanged);

            SelectedEnvironment = selectedEnv;

            if (SelectedEnvironmentViewModel == null)
            {
                SelectedEnvironmentViewModel = Environments.FirstOrDefault();
            }
        }

        /// <summary>
        /// When one environment view model changes, all the others refresh. _refreshing stops the
        /// changes raised by those Refresh calls from starting another round. The sender must be an
        /// EnvironmentInfoViewModel.
        /// </summary>
        private void OnEnvironmentChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (_refreshing)
            {
                return;
            }
            _refreshing = true;
            Environments.Except(new EnvironmentInfoViewModel[] { (EnvironmentInfoViewModel)sender }).ForEach(e => e.Refresh());
            _refreshing = false;
        }

        public override async Task<bool> OnExitingNode(WizardDirection direction)
        {
            Environments.ForEach(e => e.PropertyChanged -= OnEnvironmentChanged);
            Authentication.ConnectionChanged -= OnAuthenticationChanged;
            // Requests a stop without waiting, so the node can exit while a check is still
            // finishing.
            CancelUpgradeCheck();

            return await base.OnExitingNode(direction);
        }

        /// <summary>
        /// On connect, starts a new check unless ManageDetails is running. On disconnect, it stops
        /// the running check and waits for it.
        /// </summary>
        private async void OnAuthenticationChanged(bool isConnected)
        {
            if (isConnected && !_managingSingleEnvironment)
            {
                _upgradeRunningTask = CheckForUpgradesAsync();
            }
            else if (!isConnected)
            {
                await WaitForUpgradeCheckToFinishAsync();
            }
        }

        /// <summary>
        /// The environment argument is ignored; only the busy flag counts.
        /// </summary>
        private bool CanExecuteEnvironmentAction(IEnvironmentInfo env)
        {
            return !_executingEnvironmentAction;
        }

        /// <summary>
        /// Asks for confirmation, where No or Cancel ends the action, and then warns the user to
        /// close files. It moves to the delete-progress node with the environment as its parameter,
        /// and the busy flag is cleared in all cases.
        /// </summary>
        private async void DeleteEnvironment(IEnvironmentInfo environment)
        {
            if (_executingEnvironmentAction)
            {
                return;
            }

            try
            {
                _executingEnvironmentAction = true;

                await WaitForUpgradeCheckToFinishAsync();

                PopupResult popupResult = await PopupManager.ShowMessage(
                    Localization.InstallerViewModel_MugenAttention,
                    string.Format(Localization.InstallerViewModel_MsgBoxDeleteEnvironmentConfirmation, environment.Name),
                    PopupButtons.YesNo);

                if (popupResult == PopupResult.No || popupResult == PopupResult.Cancel)
                {
                    return;
                }

                await PopupManager.ShowMessage(
                    Localization.InstallerViewModel_MugenAttention,
                    Localization.InstallerViewModel_CloseFilesBeforeDeleteEnvironment,
                    PopupButtons.OK);

                var nextViewModel = ViewModelFactory.GetWizardNode<ProgressDeleteEnvironmentViewModel>(Tuple.Create("EnvironmentToDelete", (object)environment));

                await ParentStateMachine.TryGoToAsync(nextViewModel);
            }
            catch (Exception ex)
            {
                await PopupManager.ShowError(ex);
            }
            finally
            {
                _executingEnvironmentAction = false;
            }
        }

        /// <summary>
        /// While sign-in runs, the first button of the authentication popup is relabelled "stay
        /// offline". The finally restores the saved text and clears both flags.
        /// </summary>
        public async void ManageDetails(IEnvironmentInfo environment)
        {
            string previousCancelText = Authentication.Popup.Buttons.First().Text;

            if (_executingEnvironmentAction)
            {
                return;
            }

            try
            {
                // Returns before the busy flag is set. The guard above has made sure no other
                // action holds the flags, so the finally clears none of theirs.
                if (!environment.IsValid)
                {
                    return;
                }

                _executingEnvironmentAction = true;

                await WaitForUpgradeCheckToFinishAsync();

                _managingSingleEnvironment = true;
                Authentication.Popup.Buttons.First().Text = Localization.Labels_StayOffline;
                IEnvironmentInfo previousEnvironment = environment;
                BusyPopup busyPopup = null;
                try
                {
                    // If authentication is not ensured, the method goes on and works offline. It
                    // returns early only when authentication succeeds and a client update is
                    // required.
                    if (await Authentication.EnsureAsync(true))
                    {
                        if (Session.Current.GetManifest().ClientUpdateRequired)
                        {
                            return;
                        }
                    }
                }
                finally
                {
                    if (busyPopup != null)
                    {
                        busyPopup.Close();
                    }
                }

                if (environment == null)
                {
                    throw new MugenException(string.Format(Localization.InstallerModel_InvalidOrEmpyEnvironmentName, previousEnvironment.Name));
                }
                IInstallerEngine engine = Session.Current.CreateInstallerEngine();
                // The environment is replaced by the fresh engine's copy, and previousEnvironment
                // keeps the original for its name.
                environment = engine.ActiveContext.Environments[environment.Id];
                _InstallerState.InstallerEngine = engine;
                _InstallerState.InstallerEngine.SetEnvironment(environment);
                _InstallerState.SelectedEnvironmentInstance = environment;
                // Bundles come from the first SDK only. They are sorted by BundleOrderComparer and
                // turned into options of name and Id; with no SDK, the list is null.
                if (_InstallerState.SelectedEnvironmentInstance.Sdks.Any())
                {
                    _InstallerState.CompatibleBundles = _InstallerState.InstallerEngine.ActiveContext.GetCompatibleBundlesInContext(_InstallerState.SelectedEnvironmentInstance.Sdks.First(), Enumerable.Empty<IRelease>(), _InstallerState.SelectedEnvironmentInstance.Product)
                    .OrderBy(b => b, new BundleOrderComparer())
                    .ToList()
                    .Select(b => new Option() { Name = b.Name, Id = b.Id })
                    .ToList<IOption>();
                }
                else
                {
                    _InstallerState.CompatibleBundles = null;
                }

                var nextModel = ViewModelFactory.GetWizardNode<AdvancedSelectionViewModel>();

                await ParentStateMachine.TryGoNextAsync(nextModel);
            }
            catch (Exception ex)
            {
                await PopupManager.ShowError(ex);
            }
            finally
            {
                _managingSingleEnvironment = false;
                _executingEnvironmentAction = false;
                Authentication.Popup.Buttons.First().Text = previousCancelText;
            }
        }

        /// <summary>
        /// Sets the busy flag, waits for the upgrade check, then moves to FileExportViewModel with
        /// the environment set. The flag is cleared after the move.
        /// </summary>
        private async void ExportEnvironment(IEnvironmentInfo environment)
        {
            if (_executingEnvironmentAction)
            {
                return;
            }

            _executingEnvironmentAction = true;

            await WaitForUpgradeCheckToFinishAsync();
            var exportViewModel = ViewModelFactory.GetWizardNode<FileExportViewModel>();
            exportViewModel.EnvironmentToExport = environment;
            await ParentStateMachine.TryGoNextAsync(exportViewModel);

            _executingEnvironmentAction = false;
        }

        /// <summary>
        /// Built on first read by wrapping each environment of the recorder, read as an
        /// IMugenContext, through the view-model factory, sorted newest UseDate first. ToList keeps
        /// the same instances until the cache is cleared, so event handlers attach to and detach
        /// from the same objects.
        /// </summary>
        public IEnumerable<EnvironmentInfoViewModel> Environments
        {
            get
            {
                return _environments ?? (_environments = ((IMugenContext)_recorder).Environments
                    .Select(e => ViewModelFactory.GetViewModel<EnvironmentInfoViewModel>(Tuple.Create("environment", (object)e)))
                    .OrderByDescending(e => e.Environment.UseDate).ToList());
            }
        }

        public override bool RequireStartOverOnSignIn
        {
            get { return false; }
        }

        public override string Header
        {
            get { return Localization.Titles_DevEnvironments; }
        }

        /// <summary>
        /// Does not wait: it sets the kill flag and clears it again in a continuation once the task
        /// completes. Without a task, it does nothing.
        /// </summary>
        private void CancelUpgradeCheck()
        {
            if (_upgradeRunningTask != null)
            {
                _killUpgradeCheck = true;
                _upgradeRunningTask.ContinueWith(_ => _killUpgradeCheck = false);
            }
        }

        /// <summary>
        /// Sets the kill flag so the loop breaks before its next environment, then waits for the
        /// task. Any exception is logged, and the flag is cleared again for the next run.
        /// </summary>
        private async Task WaitForUpgradeCheckToFinishAsync()
        {
            if (_upgradeRunningTask != null)
            {
                _killUpgradeCheck = true;
                try
                {
                    await _upgradeRunningTask;
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log(ex, true);
                }
                _killUpgradeCheck = false;
            }
        }

        private ICommand _addCommand;
        public ICommand AddCommand
        {
            get { return _addCommand ?? (_addCommand = new AsyncRelayCommand(AddEnvironment)); }
        }

        /// <summary>Opens the install options; returns the step the wizard is on afterwards.</summary>
        public async Task<IMugenStateMachineNode> AddEnvironment()
        {
            var installViewModel = ViewModelFactory.GetWizardNode<InstallOptionsViewModel>();

            await ParentStateMachine.TryGoNextAsync(installViewModel);
            return ParentStateMachine.CurrentNode;
        }

        private EnvironmentInfoViewModel _selectedEnvironment;
        public EnvironmentInfoViewModel SelectedEnvironmentViewModel
        {
            get { return _selectedEnvironment; }
            set
            {
                // Refresh runs even when the same view model is assigned again.
                SetProperty(ref _selectedEnvironment, value);
                _selectedEnvironment?.Refresh();
            }
        }

        public IEnvironmentInfo SelectedEnvironment
        {
            get { return SelectedEnvironmentViewModel?.Environment; }
            // Matching by Id rather than by reference lets an environment object from another
            // engine select its view model; if nothing matches, the selection becomes null.
            set { SelectedEnvironmentViewModel = value == null ? null : Environments.FirstOrDefault(e => Equals(e.Environment.Id, value.Id)); }
        }

        public async void ShowDiagnostics()
        {
            try
            {
                // The selected environment is passed as it is, even when nothing is selected;
                // errors are shown in a popup.
                await PopupManager.Show(new DiagnosticsViewModel(new EnvironmentDiagnostics[] { new EnvironmentDiagnostics(SelectedEnvironment) }));
            }
            catch (Exception ex)
            {
                await PopupManager.ShowError(ex);
            }
        }

        public ICommand DiagnosticsCommand
        {
            get
            {
                if (_diagnosticsCommand == null)
                {
                    _diagnosticsCommand = new RelayCommand(ShowDiagnostics);
                }

                return _diagnosticsCommand;
            }
        }
    }
}
