/*
 * Runs the move of the selected environment to `RenamePath` as the final wizard step and shows its
 * progress. On entering the node, it switches to a busy display and subscribes to the
 * application-exiting event. It then awaits the environment service's move, with itself as the
 * `IProgress<int>` sink, and shows either success or the error. Finally it reveals the Back button
 * and unsubscribes. A `TaskCompletionSource` mirrors that outcome for callers of
 * `WaitForCompletion`, so `RenamePath` must be set and `OnNodeEntered` run before the result can
 * be observed.
 */
using Cyletec.NDI.Infrastructure.Events;
using Cyletec.NDI.UI;
using Cyletec.NDI.Utilities.Extensions;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    public partial class EnvironmentRenameProgressViewModel : ProgressControlViewModel, IProgress<int>
    {
        private readonly IInstallerState _installerState;
        private readonly IEnvironmentInfo _environment;
        private readonly IEnvironmentService _environmentService;
        private bool _isBusy;
        private readonly ApplicationExitingEvent _exitEvent;
        /// <summary>
        /// Recreated on each node entry. It completes with true on success, or faults with the
        /// move's exception, so awaiting `WaitForCompletion` rethrows a failed move.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;

        public ICommand _backCommand;

        public EnvironmentRenameProgressViewModel(IInstallerState installerState, IEventAggregator eventAggregator, IEnvironmentService environmentService)
        {
            _installerState = installerState;
            _environment = installerState.SelectedEnvironmentInstance;
            _environmentService = environmentService;

            // The constructor starts with a success display naming the environment, but
            // `OnNodeEntered` replaces it with the busy state before any work begins.
            ProgressControlBarVisible = false;
            ProgressControlIconSelection = IconSelection.Success;
            ProgressControlHeader = Localization.Labels_RenameEnvironmentSuccessHeader;
            ProgressControlDescription = string.Format(Localization.Labels_RenameEnvironmentSuccess, _installerState.SelectedEnvironmentInstance.Name);
            Button1Text = Localization.InstallerViewModel_Back;
            // Back stays hidden until the `finally` block in `OnNodeEntered` shows it, whichever
            // way the move ends.
            Button1Visibility = Visibility.Hidden;
            Button1Command = BackCommand;

            _exitEvent = eventAggregator.GetEvent<ApplicationExitingEvent>();
        }

        public override string ViewTypeName => "Cyletec.Mugen.ProgressControl";
        public override string Header => Localization.Labels_RenameEnvironment;
        public override bool IsFinalStep => true;
        /// <summary>
        /// Both navigation directions stay blocked while the move is running.
        /// </summary>
        public override bool CanGoNext => !_isBusy;
        public override bool CanGoPrevious => !_isBusy;
        public override IMugenStateMachineNode GetNextStep()
        {
            return ViewModelFactory.GetWizardNode<SelectEnvironmentControlViewModel>();
        }
        public string RenamePath { get; set; }

        /// <summary>
        /// As an `async void` method its result cannot be awaited, so every exception from the move
        /// is caught here and surfaced through `ShowError` and the faulted task.
        /// </summary>
        public override async void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);
            
            // WaitForComplete cannot be called before OnNodeEntered is called
            _taskCompletionSource = new TaskCompletionSource<bool>();
            CancellationToken cancellationToken = new CancellationToken();

            ShowBusy();
            // While subscribed, an application exit during the move adds a warning to the exit
            // message list, and the `finally` block removes the handler on both outcomes.
            _exitEvent.Subscribe(ExitRenameWarning);

            try
            {
                _isBusy = true;
                // Passing `this` as the progress sink routes each reported value into `Report`,
                // which drives the bar.
                await _environmentService.MoveEnvironmentAsync(_environment, RenamePath, cancellationToken, this);
                // `_isBusy` is cleared before `ShowComplete`, so the `CanExecute` refresh it
                // triggers already sees navigation allowed.
                _isBusy = false;
                ShowComplete();
                _taskCompletionSource.SetResult(true);
            }
            catch (Exception e)
            {
                _isBusy = false;
                ShowError(e);
                _taskCompletionSource.SetException(e);
            }
            finally
            {
                Button1Visibility = Visibility.Visible;
                _exitEvent.Unsubscribe(ExitRenameWarning);
            }
        }

        /// <summary>
        /// Before the first `OnNodeEntered` the source is still null, so calling this earlier
        /// throws `NullReferenceException`.
        /// </summary>
        public Task WaitForCompletion()
        {
            return _taskCompletionSource.Task;
        }

        private void ExitRenameWarning(List<string> messages)
        {
            // Appends rather than replaces, so warnings added by other exit handlers are kept.
            messages.Add(string.Format(Localization.InstallerDesktopView_ExitBadEnvironmentWarning, _installerState.SelectedEnvironmentInstance.Name));
        }
        private void ShowBusy()
        {
            ProgressControlIconSelection = IconSelection.Busy;
            ProgressControlHeader = Localization.InstallerModel_RenameBusyHeader;
            ProgressControlDescription = Localization.InsatllerModel_RenameBusyDescription;
            ProgressControlBarVisible = true;
        }

        private void ShowError(Exception e)
        {
            ProgressControlIconSelection = IconSelection.Failure;
            ProgressControlHeader = Localization.InstallerModel_RenameFailedHeader;
            try
            {
                // The exception message may carry a `{0}` placeholder, which receives the log file
                // path. A message with braces that do not form a valid format raises
                // `FormatException`, and the raw text is shown instead.
                ProgressControlDescription = string.Format(e.Message, Logger.Instance.LogFilePath);
            }
            catch (FormatException)
            {
                ProgressControlDescription = e.Message;
            }
            ProgressControlBarVisible = false;
            // Re-queries command states now that `_isBusy` is false.
            RelayCommand.RefreshCanExecuteChanged();
        }

        private void ShowComplete()
        {
            ProgressControlIconSelection = IconSelection.Success;
            ProgressControlHeader = Localization.InstallerModel_RenameCompleteHeader;
            // Shows the environment's full location, for example Root `C:\Envs` and Name `Prod`
            // give `C:\Envs\Prod`.
            ProgressControlDescription = string.Format(Localization.InstallerModelRenameCompleteDescription, Path.Combine(_environment.Root, _environment.Name));
            ProgressControlBarVisible = false;
            RelayCommand.RefreshCanExecuteChanged();
        }

        public void Report(int value)
        {
            // The value goes to the bar unchanged, with no scaling.
            ProgressControlBarValue = value;
        }
    }
}
