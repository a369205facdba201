/*
 * Wizard page that checks an existing environment for updates and then lets the user install them,
 * open the full package grid, or search again with unsafe packages allowed. Entering forward
 * starts CheckForUpdatesAsync and stores its task as CheckForUpdatesCompletion. That method moves
 * State from Searching to a result state. Each State change refreshes command availability and the
 * Show flags the view binds to. Found families are split into updates of installed families and
 * newly added ones, and DownloadSize adds their sizes. TurnSafetiesOff saves the app's original
 * unsafe setting once, and OnExitingNode puts it back.
 */
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    public class UpdateEnvironmentPopup : WizardControlViewModelBase
    {
        private readonly IInstallerState _installerState;
        private UpdateEnvironmentState _state;
        private ICommand _updateCommand;
        private ICommand _goToPackageGridCommand;
        private ICommand _turnSafetiesOffCommand;
        /// <summary>
        /// Null means safeties were never turned off on this page, so nothing is restored on exit.
        /// </summary>
        private bool? _originalSafetiesOff;
        private readonly ISessionManager _sessionManager;

        public IEnumerable<IFamily> AvailableUpdates
        {
            get { return _availableUpdates; }
            private set
            {
                SetProperty(ref _availableUpdates, value);
                // DownloadSize and its display string are computed, so their changes are raised
                // here by hand.
                OnPropertyChanged(nameof(DownloadSize));
                OnPropertyChanged(nameof(DownloadSizeDisplay));
            }
        }
        private IEnumerable<IFamily> _availableUpdates = Enumerable.Empty<IFamily>();

        public IEnumerable<IFamily> AddedUpdates
        {
            get { return _addedUpdates; }
            set
            {
                SetProperty(ref _addedUpdates, value);
                OnPropertyChanged(nameof(DownloadSize));
                OnPropertyChanged(nameof(DownloadSizeDisplay));
            }
        }
        private IEnumerable<IFamily> _addedUpdates;

        public IEnumerable<IFamily> BadBananas
        {
            get { return _badBananas; }
            private set { SetProperty(ref _badBananas, value); }
        }
        private IEnumerable<IFamily> _badBananas = Enumerable.Empty<IFamily>();

        public string DownloadSizeDisplay
        {
            // The signed total is cast to ulong for the size formatter.
            get { return Utils.SizeConverter((ulong)this.DownloadSize, false); }
        }

        public long DownloadSize
        {
            get
            {
                // For each installed family, the size is the RawSize of the one release in
                // Releases that equals LatestRelease. Added families contribute their selected
                // release's size. For example, updates of 300 and 200 bytes plus one added family
                // of 100 give 600.
                long size = AvailableUpdates.Sum(u => (long)u.Releases.Single(r => r == u.LatestRelease).RawSize);

                // AddedUpdates stays null until a search finds updates.
                if (AddedUpdates != null)
                {
                    size += (long)AddedUpdates.Sum(u => u.ReleaseSelected.RawSize);
                }

                return size;
            }
        }

        public UpdateEnvironmentState State
        {
            get { return _state; }
            private set
            {
                SetProperty(ref _state, value);
                // CanUpdate reads State, so command availability is refreshed with every
                // transition.
                RelayCommand.RefreshCanExecuteChanged();
                OnPropertyChanged(nameof(ShowNoUpdatesAvailable));
                OnPropertyChanged(nameof(ShowUpdateComplete));
                OnPropertyChanged(nameof(ShowCancelling));
                OnPropertyChanged(nameof(ShowCancelled));
                OnPropertyChanged(nameof(ShowError));
            }
        }

        public bool ShowNoUpdatesAvailable { get { return State == UpdateEnvironmentState.NoUpdatesFound; } }
        public bool ShowUpdateComplete { get { return State == UpdateEnvironmentState.Complete; } }
        public bool ShowCancelling { get { return State == UpdateEnvironmentState.Canceling; } }
        public bool ShowCancelled { get { return State == UpdateEnvironmentState.Canceled; } }
        public bool ShowError { get { return State == UpdateEnvironmentState.Error; } }
        public IEnvironmentInfo Environment { get; }

        public ICommand UpdateCommand
        {
            get { return _updateCommand ?? (_updateCommand = new RelayCommand(Update, CanUpdate)); }
        }

        public ICommand GoToPackageGridCommand
        {
            get { return _goToPackageGridCommand ?? (_goToPackageGridCommand = new RelayCommand(GoToPackageGrid)); }
        }

        public ICommand TurnSafetiesOffCommand
        {
            get { return _turnSafetiesOffCommand ?? (_turnSafetiesOffCommand = new RelayCommand(TurnSafetiesOff)); }
        }

        public UpdateEnvironmentPopup(IInstallerState installerState, IEnvironmentInfo environment, ISessionManager sessionManager)
        {
            _installerState = installerState;
            this.Environment = environment;
            _sessionManager = sessionManager;
        }

        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);

            if (direction == WizardDirection.Previous)
            {
                //There is a known issue with Airwave where you clicked add a new environment and get only locked versions shown
                //Which would be incorrect to continue with. We need to go back up here in order to refresh the list of packages when
                //a user comes back from the next step.
                ParentStateMachine.TryGoPreviousAsync().Wait();
                return;
            }
            // This is not awaited here; the stored task lets other code wait for the search to
            // finish.
            CheckForUpdatesCompletion = CheckForUpdatesAsync();
        }

        public async Task CheckForUpdatesAsync()
        {
            try
            {
                // Setting Searching first disables Update for the whole search.
                State = UpdateEnvironmentState.Searching;

                var service = new UpdateService(_installerState.InstallerEngine, AppContext);
                var availableUpdates = await service.GetAvailableUpdatesAsync(Environment, true);
                // The result is materialised once because it is enumerated several times below.
                var updates = availableUpdates.ToList();

                if (!updates.Any())
                {
                    State = UpdateEnvironmentState.NoUpdatesFound;
                }
                else
                {
                    // Families that already have an installed release count as updates. They are
                    // ordered with the currently selected SDK first, then other SDKs, then by
                    // Order.
                    AvailableUpdates = updates.Select(r => r.Family)
                        .Where(f => f.ReleaseInstalled != null)
                        .OrderByDescending(f => f.IsCurrentlySelectedSDK())
                        .ThenByDescending(f => f.IsSDK)
                        .ThenBy(f => f.Order).ToList();

                    // Families with no installed release are additions and are ordered by Order
                    // only.
                    AddedUpdates = updates.Select(r => r.Family)
                        .Where(f => f.ReleaseInstalled == null)
                        .OrderBy(f => f.Order).ToList();
                    State = UpdateEnvironmentState.UpdatesFound;

                    // The state is downgraded to UpdatesFoundWithMasterableIssue when an
                    // environment SDK is currently masterable and it, or one of its masterable
                    // addons, is among the updates. The selected releases must also include an
                    // SDK, or an addon with an SDK parent, that is not currently masterable.
                    // CanUpdate still allows both states.
                    if (Environment.Sdks.Any(sdk => sdk.IsCurrentlyMasterable() &&
                                                    (updates.Contains(sdk) ||
                                                     updates.Intersect(sdk.GetCurrentlyMasterableAddons()).Any())))
                    {
                        if (updates.Select(r => r.Family.ReleaseSelected)
                            .Where(u => u.IsSDK || u.AddOnParents.Any(p => p.IsSDK))
                            .Any(u => !u.IsCurrentlyMasterable()))
                        {
                            State = UpdateEnvironmentState.UpdatesFoundWithMasterableIssue;
                        }
                    }
                }
            }
            catch (UpdateNotPossibleException e)
            {
                //Bad Banana found in the environment. Shows an error and lets the person try and install any available updates.
                State = UpdateEnvironmentState.NoUpdatesFoundWithError;
                // Families carried by the exception are exposed as BadBananas. This state does not
                // enable Update.
                BadBananas = e.Families;
            }
            catch (Exception)
            {
                // Any other failure ends in Error, which leaves Update disabled.
                State = UpdateEnvironmentState.Error;
            }
        }

        public async void Update()
        {
            try
            {
                // Selects this page's environment in the shared installer state, then jumps
                // directly to the install-releases step. Failures are shown in a popup because an
                // async void method has no caller to receive them.
                _installerState.SelectedEnvironmentInstance = Environment;
                await ParentStateMachine.TryGoToAsync(ViewModelFactory.GetWizardNode<InstallReleasesControlViewModel>());
            }
            catch (Exception ex)
            {
                await PopupManager.ShowError(ex);
            }
        }

        public async void GoToPackageGrid()
        {
            try
            {
                //re-create the installer engine to remove semi interactive boundaries.
                //Then attempt to co go back to the installer engine and do it.
                //If they say no to forcing, then they will end up with the previous installer engine.
                _installerState.InstallerEngine = _sessionManager.Current.CreateInstallerEngine();
                // The fresh engine is given this environment before it becomes the selected
                // instance.
                _installerState.InstallerEngine.SetEnvironment(Environment);
                _installerState.SelectedEnvironmentInstance = Environment;

                //Since changing from this workflow is a bit of a pain, just go to the packages
                await ParentStateMachine.TryGoNextAsync<AdvancedSelectionViewModel>();
            }
            catch (Exception ex)
            {
                await PopupManager.ShowError(ex);
            }
        }

        private void TurnSafetiesOff()
        {
            // Only the first call records the app's setting, so repeated clicks keep the true
            // original value.
            _originalSafetiesOff = _originalSafetiesOff ?? AppContext.IsUnsafe;
            AppContext.IsUnsafe = true;
            // This reruns the search with unsafe packages allowed. Its task is not stored in
            // CheckForUpdatesCompletion.
            CheckForUpdatesAsync();
        }

        public bool CanUpdate()
        {
            return State == UpdateEnvironmentState.UpdatesFound ||
                State == UpdateEnvironmentState.UpdatesFoundWithMasterableIssue;
        }

        public override Task<bool> OnExitingNode(WizardDirection direction)
        {
            // Leaving in either direction restores the original setting, but only if
            // TurnSafetiesOff was used.
            if (_originalSafetiesOff != null)
            {
                AppContext.IsUnsafe = _originalSafetiesOff.Value;  //revert at end of update process.
            }
            return base.OnExitingNode(direction);
        }

        public string NoUpdatesAvailableWithErrorAndNav
        {
            get
            {
                // The setting is read with a default of false when it is absent.
                if (AppContext.Settings.GetSettingValue<bool>("UnsafePackageSelectionEnabled", false))
                    return Localization.Errors_NoUpdatesAvailableWithErrorAndNav;

                return Localization.Errors_NoUpdatesAvailableWithErrorAndNavAndUnsafe;
            }
        }

        public string UpdateMessageWithMasterableIssue
        {
            get { return Localization.Messages_UpdateMessageWithMasterableIssue; }
        }

        public Task CheckForUpdatesCompletion { get; private set; }

        public override string Header
        {
            get { return Localization.Titles_UpdateEnvironmentEx; }
        }

        public override string ViewTypeName { get { return "Cyletec.Mugen.UpdateEnvironmentView"; } }
    }
}
