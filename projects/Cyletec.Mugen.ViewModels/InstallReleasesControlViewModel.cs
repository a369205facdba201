namespace Cyletec.Mugen
{
    using Cyletec.NDI.Common;
    using Cyletec.NDI.Common.Models;
    using Cyletec.NDI.Infrastructure;
    using Cyletec.NDI.Infrastructure.Events;
    using Cyletec.NDI.UI;
    using Cyletec.NDI.UI.Dialogs;
    using Prism.Events;
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Cyletec.Mugen.Extensions;
    using Cyletec.NDI.Utilities;
    using Cyletec.NDI.Utilities.Extensions;
    using System.Collections.Generic;
    using System.Linq;

    public class InstallReleasesControlViewModel : WizardControlViewModelBase, IInstallationViewer
    {
        #region Private Properties

        private ICommand _showDetailsCommand;
        private CancellationTokenSource _cancellationTokenSource;
        private TaskCompletionSource<bool> _taskCompletionSource;

        private readonly IRecorder _recorder;
        private readonly IInstallerState _InstallerState;
        private readonly ISessionManager _sessionManager;
        private bool _includeUnsafeNotification = false;
        private readonly IAuthenticationService _authentication;
        private readonly IMessageDispatcher _messageDispatcher;
        private RelayCommand _openEnvironmentDirCommand;
        private ICommand _CancelCommand;
        private ICommand _openPkgLocationCommand;
        #endregion

        #region Public Properties

        public override string ViewTypeName { get; } = "Cyletec.Mugen.InstallPackagesControl";

        #endregion

        #region ctor

        /// <summary>
        /// Class should never be constructed outside of IoC containers.
        /// 
        /// If you find a need to do so, there may be a bug that needs to be
        /// resolved, or logic that needs to be migrated somewhere else.
        /// </summary>
        public InstallReleasesControlViewModel(IInstallerState InstallerState, IAuthenticationService authentication,
            IEventAggregator eventAggregator, IRecorder recorder, ISessionManager sessionManager, IMessageDispatcher messageDispatcher)
        {
            _recorder = recorder;
            _InstallerState = InstallerState;
            _sessionManager = sessionManager;
            _authentication = authentication;
            _messageDispatcher = messageDispatcher;

            DisableLongTermCaching = false;

            // Adds an exit warning only while an installation is still running. The message names
            // the selected environment when one is set.
            eventAggregator.GetEvent<Cyletec.NDI.Infrastructure.Events.ApplicationExitingEvent>().Subscribe(m =>
            {
                if (_taskCompletionSource != null && !_taskCompletionSource.Task.IsCompleted && !_taskCompletionSource.Task.IsCanceled && !_taskCompletionSource.Task.IsFaulted)
                {
                    m.Add(string.Format(Localization.InstallerViewModel_ExitWarning, _InstallerState.SelectedEnvironmentInstance?.Name));
                }
            });
        }
        #endregion

        public RelayCommand OpenEnvironmentDirectory
        {
            get
            {
                // CanGoPrevious equals CanGoNext, so the folder can be opened only after the
                // install task has completed.
                return _openEnvironmentDirCommand ?? (_openEnvironmentDirCommand = new RelayCommand(OpenEnvRoot, () => CanGoPrevious));
            }
        }

        public void OpenEnvRoot()
        {
            if (_InstallerState.SelectedEnvironmentInstance == null)
                return;

            PackageSelectionHelpers.OpenEnvironmentPath(PopupManager, _InstallerState.SelectedEnvironmentInstance);
        }

        public void ShowDetails(IRelease release)
        {
            PopupManager.ShowError(release.StatusMessage);
        }

        public string SelectedEnvLocation
        {
            get
            {
                if (_InstallerState.SelectedEnvironmentInstance == null)
                    return string.Empty;
                var defaultValue = _InstallerState.SelectedEnvironmentInstance.GetInstallationPath();

                return defaultValue;
            }
        }

        #region Commands

        /// <summary>
        /// Gets the cancel command backing "CancelCommand"/
        /// The underlying command should be used when the Installer engine execution can be halted by the user.
        /// </summary>
        public override ICommand CancelCommand
        {
            get
            {
                // Cancel is enabled only while the install has not finished, which is the reverse
                // of Back.
                _CancelCommand = _CancelCommand ?? new RelayCommand(
                    () => CancelInstallation(false),
                    () => !CanGoPrevious);

                return _CancelCommand;
            }
        }

        public async Task CancelInstallation(bool doNotPrompt)
        {
            // Check if the cancellation token source is still valid
            if (_cancellationTokenSource == null ||
                _cancellationTokenSource.IsCancellationRequested)
                return;

            if (doNotPrompt ||
                (await ShowCancelDialog()) == PopupResult.YesVerify)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        public ICommand OpenPackageLocationCommand => _openPkgLocationCommand ?? (_openPkgLocationCommand = new RelayCommand<IRelease>(OpenPackageLocation, CanOpenLocation));

        public bool CanOpenLocation(IRelease release)
        {
            if (release == null)
            {
                return false;
            }

            // Global releases have no per-environment folder to open.
            return !release.IsGlobal;
        }

        public void OpenPackageLocation(IRelease release)
        {
            if (release == null)
                return;

            PackageSelectionHelpers.OpenInstallationPath(PopupManager, release, _InstallerState.SelectedEnvironmentInstance);
        }
        #endregion

        #region Properties

        public NDIObservableCollection<IRelease> Releases { get; set; }

        public IEnvironmentInfo Environment => _InstallerState.SelectedEnvironmentInstance;

        bool DisableLongTermCaching { get; set; }

        #endregion

        #region Overrides
        /// <summary>
        /// Represents the next step based on the installation selections and success of the installation.
        /// </summary>
        public override IMugenStateMachineNode GetNextStep()
        {
            if (ForceNextStep != null)
            {
                // If we're being forced for some reason, always do so
                return ForceNextStep;
            }

            // After installing, the wizard goes to environment selection with this environment
            // preselected; with no recorded environments there is no next step.
            if (_recorder.Environments.Any())
            {
                var viewModel = ViewModelFactory.GetWizardNode<SelectEnvironmentControlViewModel>();
                viewModel.SelectedEnvironment = Environment;
                return viewModel;
            }

            return null;
        }

        public override bool CanGoPrevious => CanGoNext;

        public override bool CanChangeSignin { get; }

        /// <summary>
        /// Represents that we've launched the install and it's been completed.
        /// </summary>
        public override bool CanGoNext => _taskCompletionSource != null && _taskCompletionSource.Task.IsCompleted;

        public IMugenStateMachineNode ForceNextStep { get; set; }

        public override async Task<bool> OnEnteringNode(WizardDirection direction)
        {
            // The export setting is copied onto the engine here and again in TryInstall, because
            // TryInstall can replace the engine with a new one.
            _InstallerState.InstallerEngine.ExportEnvironmentConfiguration = _InstallerState.ExportEnvironmentConfiguration;

            /* Make these assets available */
            await _InstallerState.InstallerEngine.RunPreInstallationTasks(CancellationToken.None);

            return await Task.FromResult(true);
        }

        public override void OnNodeEntered(WizardDirection direction)
        {
            // Call the base implementation
            base.OnNodeEntered(direction);

            // Not awaited; TryInstall is async void and catches its own errors, and callers wait
            // through WaitAsync.
            TryInstall();
        }

        private async void TryInstall()
        {
            // A fresh completion source and token per entry; the exit warning and CanGoNext read
            // these fields.
            _taskCompletionSource = new TaskCompletionSource<bool>();

            // Grab the cancellation source token.
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;

            _InstallerState.InstallerEngine.IsAuthenticated = _authentication.IsConnected;
            IncludeUnsafeNotification = _InstallerState.InstallerEngine.ActiveContext.HasUnsafePackage();

            try
            {
                // Only an unauthenticated install that the cache cannot satisfy needs sign-in; a
                // refused sign-in marks every release canceled and ends through the catch path.
                if (_InstallerState.InstallerEngine.IsAuthenticated == false &&
                    (_InstallerState.InstallerEngine.IsInstallationInCache() == false))
                {
                    if (!await _authentication.EnsureAsync(true))
                    {
                        _InstallerState.InstallerEngine.InstallationSequence.SetReleaseStatusTo(ReleaseInstallationStatus.InstallationCanceled, false);
                        throw new OperationCanceledException();
                    }

                    // Re-create the online manifests with the right performance mode when they become available
                    // We want the actions that the user assigned as well
                    var actions = _InstallerState.InstallerEngine.InstallationSequence.Select(r => Tuple.Create(r.Id, r.Action));
                    _InstallerState.InstallerEngine = _sessionManager.Current.CreateInstallerEngine(_InstallerState.InstallerEngine);
                    foreach (var actionForEntry in actions)
                    {
                        _InstallerState.InstallerEngine.ActiveContext.Releases[actionForEntry.Item1].Family.Action = actionForEntry.Item2;
                    }
                }

                // A new collection is raised before filling, so the view binds once and then
                // receives the added items.
                Releases = new NDIObservableCollection<IRelease>();
                OnPropertyChanged(nameof(Releases));
                Releases.AddRange(_InstallerState.InstallerEngine.InstallationSequence);

                _InstallerState.InstallerEngine.ExportEnvironmentConfiguration = this._InstallerState.ExportEnvironmentConfiguration;

                // Run the installation.
                await _InstallerState.InstallerEngine.RunAsync(true, cancellationToken);
                _taskCompletionSource.SetResult(true);
            }
            catch (Exception e)
            {
                await _messageDispatcher.ShowError(e, 0);
                // Completing the task with the exception makes WaitAsync and GoAsync rethrow it; a
                // cancellation also lands here.
                _taskCompletionSource.SetException(e);
            }
            finally
            {
                // Only after a cancellation is the forced next step cleared.
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    // In the event where the user just clicks "Back" and 
                    // we don't want to force the environment menu to be displayed 
                    // we want to make sure to reset this state if the user goes back
                    ForceNextStep = null;
                }

                // Force the state of the "Back" and "Cancel" buttons to be refreshed
                // CanGoPrevious now evaluates to true, so we should re-evaluate these buttons to show proper state.
                RelayCommand.RefreshCanExecuteChanged();
            }
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            // In pursuit of giving the user flexibility to pick and choose their journey,
            // we are releasing the hold on the wizard workflow.
            if (direction == WizardDirection.New ||
                direction == WizardDirection.Reset)
            {
                ParentStateMachine.Flow = null;
            }

            // Call the base implementation
            base.OnNodeExit(direction);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Expose the task of entering the Install states to ensure the installation routines have finished.
        /// In the event of an exception, expect the thrown exception bubble to the caller.
        /// </summary>
        public Task WaitAsync()
        {
            // Before any install has started this returns an already completed task.
            return _taskCompletionSource == null ? Task.FromResult(true) : _taskCompletionSource.Task;
        }

        /// <summary>
        /// Expose a method to go to this wizard node, and then to block forward progress until the installation has completed.
        /// Useful for the main application's environment retrieval logic
        /// </summary>
        /// <returns></returns>
        public async Task GoAsync()
        {
            await ParentStateMachine.TryGoNextAsync(this);
            await this.WaitAsync();
        }
        #endregion

        #region Header and Instructions

        public override string Header
        {
            get
            {
                return Localization.Labels_InstallPackages;
            }
        }

        public override bool IsFinalStep => true;

        #endregion

        public bool ShowEnvironmentDetails => _InstallerState.SelectedEnvironmentInstance != null;

        public ICommand ShowDetailsCommand
        {
            get { return _showDetailsCommand ?? (_showDetailsCommand = new RelayCommand<IRelease>(ShowDetails)); }
        }

        public override bool CanChangeSettings => false;

        public bool IncludeUnsafeNotification
        {
            get => _includeUnsafeNotification;
            set => SetProperty(ref _includeUnsafeNotification, value);
        }

        public IRecorder Recorder { get { return _recorder; } }
    }
}
