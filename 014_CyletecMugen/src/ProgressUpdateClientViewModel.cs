/*
 * Runs the wizard page that downloads and applies a client update. On entry it creates a fresh
 * installer engine from the current session, subscribes to its download progress and completion
 * events, and starts the upgrade from the stored URL. Progress events drive the bar and message
 * until Completed is set. Completion, or an exception when starting, ends the application through
 * the UI dispatcher with 0 or -1, and failures show an error dialog first. Cancelling sets a flag
 * so the later completion event is ignored, and leaving the page unsubscribes from the engine kept
 * in the shared installer state.
 */
using System;
using System.Windows;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    public class ProgressUpdateClientViewModel : ProgressControlViewModel
    {
        /// <summary>
        /// Exit codes passed to QuitApp: 0 when the download result is not Failed, -1 on a failed
        /// result or when starting the upgrade throws.
        /// </summary>
        private const int SUCCESS_CODE = 0;
        private const int ERROR_CODE = -1;

        /// <summary>
        /// Reset on each entry and set by cancelUpdateProcess. It makes the completion handler
        /// return early and disables the cancel button.
        /// </summary>
        private bool _cancellingProcess = false;

        /// <summary>Contains the shared state between all the view models during the install process.</summary>
        private InstallerState _InstallerState { get; set; }

        /// <summary>
        /// Passed to BeginClientUpgrade and formatted into the error dialog text.
        /// </summary>
        private string _UpdateUrl { get; set; }

        public ProgressUpdateClientViewModel(string UpdateUrl, InstallerState InstallerState, IUIApplicationState state)
            : base(state)
        {
            // if any of the arguments are null we can't proceed
            if (string.IsNullOrEmpty(UpdateUrl))
            {
                // An empty string is rejected the same way as null.
                throw new ArgumentNullException("UpdateUrl");
            }

            _UpdateUrl = UpdateUrl;
            _InstallerState = InstallerState;

            // While the download runs, only the slot-2 button is shown, and it acts as Cancel.
            Button2Text = Localization.InstallerViewModel_Cancel;
            Button0Visibility = Visibility.Hidden;
            Button1Visibility = Visibility.Hidden;
            Button2Visibility = Visibility.Visible;
            // Enabled only while not cancelling and not completed, so a second click is blocked
            // once the first has run.
            Button2Command = new RelayCommand(() =>
            {
                Cancelled = true;
                cancelUpdateProcess();
                ParentStateMachine.TryGoPreviousAsync();
            }, canCancelDeleteProcess);
            Button0Command = new RelayCommand(() =>
            {
                Cancelled = false;
                ParentStateMachine.TryGoPreviousAsync();
            }, () => Completed);
        }

        public override bool CanGoPrevious
        {
            get { return Completed; }
        }

        public override bool CanGoNext
        {
            get { return Completed; }
        }

        public override string ViewTypeName
        {
            get { return "Cyletec.Mugen.ProgressControl"; }
        }

        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);

            // A new engine is stored in the shared state on each entry, and OnNodeExit detaches
            // from that same instance. Handlers are attached before BeginClientUpgrade so early
            // events reach this page.
            _InstallerState.InstallerEngine = Session.Current.CreateInstallerEngine();
            _InstallerState.InstallerEngine.FileDownloadCompleted += InstallerEngine_FileDownloadCompleted;
            _InstallerState.InstallerEngine.FileDownloadProgressUpdate += this.InstallerEngine_FileDownloadProgressUpdate;

            _cancellingProcess = false;
            ProgressControlMessage = string.Empty;
            ProgressControlBarValue = 0;
            ProgressControlBarVisible = true;
            Completed = false;
            ProgressControlMessage = string.Format(Localization.InstallerViewModel_DownloadingClientUpdate);
            ProgressControlHeader = Localization.InstallerViewModel_ClientUpdateHeader;

            // If starting throws, no completion event arrives, so this path shows the error, marks
            // the page completed and quits with -1 itself.
            try
            {
                _InstallerState.InstallerEngine.BeginClientUpgrade(_UpdateUrl);
            }
            catch (Exception)
            {
                ShowError();
                Completed = true;
                QuitApp(ERROR_CODE);
            }
        }

        private void ShowError()
        {
            MugenDialogHelper.MugenDialog(Localization.InstallerViewModel_MugenAttention, string.Format(Localization.InstallerViewModel_UnableToUpdateClient, _UpdateUrl), true, false, "");
        }

        private void QuitApp(int returnCode)
        {
            // BeginInvoke queues the shutdown on the UI thread and returns at once. The return
            // code and IsShuttingDown are set before Shutdown is called.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                ((IApplicationState)_appState).ApplicationReturnCode = returnCode;
                ApplicationState.IsShuttingDown = true;
                Application.Current.Shutdown(returnCode);
            }));
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            base.OnNodeExit(direction);

            _InstallerState.InstallerEngine.FileDownloadCompleted -= InstallerEngine_FileDownloadCompleted;
            _InstallerState.InstallerEngine.FileDownloadProgressUpdate -= this.InstallerEngine_FileDownloadProgressUpdate;
        }

        private void cancelUpdateProcess()
        {
            _cancellingProcess = true;
            _InstallerState.InstallerEngine.CancelClientUpgrade();
            // Setting Completed enables navigation and the slot-0 command, and stops further
            // progress updates.
            Completed = true;
        }

        private bool canCancelDeleteProcess()
        {
            return !_cancellingProcess && !Completed;
        }

        private void InstallerEngine_FileDownloadProgressUpdate(ProgressUpdateEventArgs obj)
        {
            // Progress that arrives after completion or cancel is dropped so the final display is
            // not overwritten.
            if (!Completed)
            {
                ProgressControlBarValue = obj.Percentage;
                ProgressControlMessage = obj.Message;
            }
        }

        void InstallerEngine_FileDownloadCompleted(RequestResult obj)
        {
            if (_cancellingProcess)
            {
                return;
            }

            ProgressControlBarValue = 100;
            Completed = true;
            int applicationReturnCode = SUCCESS_CODE;
            // Only Failed counts as failure. Any other result type quits with 0.
            if (obj.ResultType == RequestResult.Result.Failed)
            {
                ShowError();
                applicationReturnCode = ERROR_CODE;
            }

            QuitApp(applicationReturnCode);
        }
    }
}
