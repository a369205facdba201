/*
 * Wizard screen that runs a set of progress items together and reports how they ended. Entering
 * the node starts every item's ExecuteAsync, subscribes to their dialog requests, waits for all
 * the tasks and then shows a failure, cancelled or success popup; leaving the node unsubscribes.
 * Next is allowed only after everything has finished with no failure, no abort and not every item
 * cancelled, and Back only when nothing is running. An abort command cancels each item after
 * confirmation, and a log command toggles showing one item's log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    public class MultipleProgressViewModel : WizardControlViewModelBase
    {
        /// <summary>
        /// InProgress is true while any task added here is still incomplete.
        /// </summary>
        private readonly List<Task> _tasks = new List<Task>();
        private string _description;
        private IProgressViewModel _logItem;
        private bool _logMode;
        private IEnumerable<IProgressViewModel> _items;
        private RelayCommand _abortCommand;
        private RelayCommand<IProgressViewModel> _logCommand;

        #region Model Properties

        public override string ViewTypeName => "Cyletec.Mugen.MultipleProgressView";

        /// <summary>
        /// Example: with three items, one cancelled and two done, Next is allowed; with all three
        /// cancelled, it is blocked.
        /// </summary>
        public override bool CanGoNext => !InProgress && !Aborted && !AnyFailed && !AllCancelled;

        public override bool CanGoPrevious => !InProgress;

        public override string Header => Localization.Labels_UpdateHardware;

        public override string Instruction => Description;


        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(Instruction));
            }
        }

        public IProgressViewModel LogItem
        {
            get => _logItem;
            set
            {
                _logItem = value;
                OnPropertyChanged(nameof(LogItem));
            }
        }

        public bool LogMode
        {
            get => _logMode;
            set
            {
                _logMode = value;
                OnPropertyChanged(nameof(LogMode));
            }
        }

        public IEnumerable<IProgressViewModel> Items
        {
            get => _items;
            set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public bool InProgress => _tasks.Any(t => !t.IsCompleted);

        /// <summary>
        /// Both read Items, so Items must be set. AllCancelled is true for an empty list, because
        /// All on an empty sequence is true.
        /// </summary>
        public bool AnyFailed => Items.Any(i => i.WasErrorEncountered);

        public bool AllCancelled => Items.All(i => i.IsCancelled);

        public bool CancelledOrFailed => AnyFailed || AllCancelled;

        public string CompleteText
        {
            get
            {
                // Failure is checked first, so a mix of failures and cancellations reports
                // failure. CompleteDescription uses the same order.
                if (AnyFailed)
                {
                    return Localization.InstallerViewModel_Failure;
                }

                if (AllCancelled)
                {
                    return Localization.InstallerViewModel_Canceled;
                }

                return Localization.InstallerViewModel_Completed;
            }
        }

        public string CompleteDescription
        {
            get
            {
                if (AnyFailed)
                {
                    return Localization.InstallerViewModel_FailedDeviceUpdate;
                }

                if (AllCancelled)
                {
                    return Localization.InstallerViewModel_CancelledDeviceUpdate;
                }

                return Localization.InstallerViewModel_SuccessfulDeviceUpdate;
            }
        }

        public bool Aborted { get; private set; }

        #endregion Model Properties

        #region  command Properties

        public ICommand AbortCommand
        {
            get
            {
                if (_abortCommand == null)
                {
                    _abortCommand = new RelayCommand(async () =>
                    {
                        var result = await PopupManager.ShowMessage(Localization.InstallerViewModel_MugenAttention, Localization.InstallerViewModel_ShouldAbortHardwareUpdate, PopupButtons.YN, PopupIcon.Warning);

                        // Only a No result keeps the updates running; any other result goes on to
                        // cancel them.
                        if (result == PopupResult.No ||
                            result == PopupResult.NoButton)
                        {
                            return;
                        }

                        CancelInProgressUpdates();
                    },
                    () => CanCancel && InProgress && !Aborted);
                }
                return _abortCommand;
            }
        }

        public ICommand LogCommand
        {
            get
            {
                if (_logCommand == null)
                {
                    _logCommand = new RelayCommand<IProgressViewModel>((param) =>
                    {
                        IProgressViewModel devitem = param;
                        if (devitem == null)
                            return;

                        // LogMode toggles: a second call hides the log whatever item is passed,
                        // and leaves LogItem unchanged.
                        if (LogMode)
                        {
                            LogMode = false;
                            return;
                        }

                        LogMode = true;
                        LogItem = devitem;
                    });
                }
                return _logCommand;
            }
        }

        #endregion commands Properties

        #region command methods

        public override async void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);

            if (Items != null)
            {
                foreach (var item in Items)
                {
                    item.ShowWizardDialog += OnWizardDialog;
                    _tasks.Add(item.ExecuteAsync());
                }

                // Completes when every item's task has finished. The popup then follows the same
                // order as CompleteText: failure, then all cancelled, then success.
                await Task.WhenAll(_tasks);

                if (AnyFailed)
                {
                    await this.PopupManager.ShowError(CompleteDescription);
                }
                else if (AllCancelled)
                {
                    await this.PopupManager.Show(CompleteText, CompleteDescription, PopupButtons.OK, PopupIcon.Info);
                }
                else
                {
                    await this.PopupManager.Show(CompleteText, CompleteDescription, PopupButtons.OK, PopupIcon.Success);
                }
            }
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            if (Items != null)
            {
                foreach (var item in Items)
                {
                    item.ShowWizardDialog -= OnWizardDialog;
                }
            }

            base.OnNodeExit(direction);
        }

        private void OnWizardDialog(IWizardDialogNode obj)
        {
            if (obj == null)
            {
                return;
            }

            // Posted to the dispatcher, so the event handler returns at once and the dialog opens
            // on the UI thread. A dialog without its own view is given the wizard's containing
            // view, and Cleanup runs after ShowDialog returns.
            var action = new Action(() =>
            {
                if (obj.DialogView == null)
                {
                    obj.DialogView = this.ParentStateMachine.ContainingView;
                }
                obj.Initialize();
                ParentStateMachine.ContainingView.ShowDialog(obj.ViewTypeName, obj, obj.FullScreen);
                ParentStateMachine.ContainingView.ActivateWindow();
                obj.Cleanup();
            });
            Application.Current.Dispatcher.BeginInvoke(action);
        }

        private void CancelInProgressUpdates()
        {
            if (Items != null)
            {
                foreach (var item in Items)
                {
                    item.CancelCommand.Execute(item);
                }
                // Aborted is set once each item has been sent a cancel request. It is only set
                // here, so Next stays disabled for the life of this view model.
                Aborted = true;
                OnPropertyChanged(nameof(Aborted));
            }
        }

        #endregion command methods

        /// <summary>
        /// As a final step, Next from here restarts the wizard instead of pushing this node onto
        /// the back history.
        /// </summary>
        public override bool IsFinalStep => true;

        public override bool CanChangeSettings => false;
    }
}
