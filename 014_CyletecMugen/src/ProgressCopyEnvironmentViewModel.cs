/*
 * Runs an environment copy as a wizard progress node. OnEnteringNode asks the app state for
 * permission to change the environment list, creates the destination environment record and makes
 * it the selected instance. OnNodeEntered then subscribes to the engine's progress and completion
 * events and starts the content copy. Progress events drive the bar until Completed is set. On
 * failure or cancellation the partial copy is deleted, and OnNodeExit removes the event
 * subscriptions.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    class ProgressCopyEnvironmentViewModel : ProgressControlViewModel
    {
        #region Fields
        /// <summary>
        /// Set once cancellation is requested, so the cancel button's canExecute turns false even
        /// before the engine reports the run as finished.
        /// </summary>
        bool _cancellingCopyProcess;
        #endregion

        #region Properties
        InstallerState _InstallerState { get; set; }

        CopyEnvironmentSettings _CopySettings { get; set; }
        #endregion

        #region CTOR
        public ProgressCopyEnvironmentViewModel(CopyEnvironmentSettings CopySettings, InstallerState InstallerState, IUIApplicationState state)
            : base(state) {
            if (InstallerState == null || CopySettings == null)
            {
                throw new ArgumentNullException();
            }
            _InstallerState = InstallerState;
            _CopySettings = CopySettings;

            //Button 2 will be "OK" when done.
            Button2Text =  Localization.InstallerViewModel_OK;
            // Button0 is the cancel button and Button2 the OK button shown when done; Button1
            // stays hidden.
            Button0Visibility = Visibility.Visible;
            Button1Visibility = Visibility.Hidden;
            Button2Visibility = Visibility.Visible;
            this.Button0Command = new RelayCommand(() =>
                {
                    this.Cancelled = true;
                    cancelCopyProcess();
                },
                () => canCancelCopyProcess()
            );
            // OK is enabled only once Completed is true; it clears Cancelled and asks the parent
            // state machine for two steps back.
            this.Button2Command = new RelayCommand(() =>
                {
                    this.Cancelled = false;
                    ParentStateMachine.TryGoPreviousAsync();
                    ParentStateMachine.TryGoPreviousAsync();
                },
                () => this.Completed
            );
        }
        #endregion

        #region ProgressControlViewModel interface
        /// <summary>
        /// Navigation both ways stays locked until the copy has finished, failed or been cancelled.
        /// </summary>
        public override bool CanGoPrevious
        {
            get { return this.Completed; }
        }

        public override bool CanGoNext
        {
            get { return this.Completed; }
        }

        public override string ViewTypeName
        {
            get
            {
                return "Cyletec.Mugen.ProgressControl";
            }
        }

        public override System.Threading.Tasks.Task<bool> OnEnteringNode(WizardDirection direction)
        {
            // Entering is refused when the app state withholds permission to change the
            // environment list; once granted, each failure path below releases it via
            // EnvironmentListChangeComplete.
            if (!_appState.GetPermissionToChangeEnvironmentList())
            {
                return Task.FromResult(false); // Block entering of the wizard node
            }

            IEnvironmentInfo envInstance;
            // Any exception in here, including an InvalidCastException when the source is not an
            // EnvironmentInfo, becomes an error popup and a refused entry.
            try
            {
                //If we're in local only and try to create an environment then the connection doesn't need to be set
                //but we still need a server to resolve identities against and to resolve LDN resource dependencies
                if (!Authentication.Instance.IsConnected)
                {
                    //grab the server context from the instance we are duplicateing 
                    IEnvironmentContext serverContext = ((EnvironmentInfo)_CopySettings.SourceEnvironment).Context;
                    _InstallerState.InstallerEngine.ServerManifest = serverContext;
                }

                // Registers the destination environment with the same SDKs as the source; its
                // content is copied only later, in OnNodeEntered.
                envInstance = _InstallerState.InstallerEngine.CreateEnvironment(_CopySettings.DestinationName, _CopySettings.DestinationRoot, _CopySettings.SourceEnvironment.Sdks);
                if (envInstance == null)
                {
                    MessagePopup.ShowError(Localization.InstallerViewModel_UnableToCreateNewEnvironment);
                    _appState.EnvironmentListChangeComplete();
                    return Task.FromResult(false); 
                }
                // Save the loaded environment
                _InstallerState.SelectedEnvironmentInstance = envInstance;

                return Task.FromResult(envInstance != null); // Allow entering of the wizard node
            }
            catch (Exception ex)
            {
                MessagePopup.ShowError(Localization.InstallerViewModel_UnableToStartCopy + "\n" + ex.Message);
                _appState.EnvironmentListChangeComplete();
                return Task.FromResult(false); // Block entering of the wizard node
            }
        }

        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);

            // Subscribed here and removed in OnNodeExit, so engine events reach this node only
            // while it is current.
            _InstallerState.InstallerEngine.CopyProgressUpdate += _engine_CopyProgressUpdate;
            _InstallerState.InstallerEngine.CopyEnvironmentContentCompleted += _engine_CopyEnvironmentCompleted;

            _cancellingCopyProcess = false;

            ProgressControlMessage = string.Empty;
            ProgressControlBarValue = 0;
            ProgressControlBarVisible = true;
            ProgressControlMessage = String.Format(Localization.InstallerViewModel_CopyingEnvironmentName, _CopySettings.SourceEnvironment.Name);
            ProgressControlHeader = Localization.InstallerViewModel_EnvironmentCopy;

            // Both paths join root and name, e.g. root D:\Envs with name Main gives D:\Envs\Main;
            // the destination is the folder DeleteFailedEnvironmentCopy removes.
            String sourcePath = Path.Combine(_CopySettings.SourceEnvironment.Root, _CopySettings.SourceEnvironment.Name);
            String destPath = Path.Combine(_CopySettings.DestinationRoot, _CopySettings.DestinationName);

            try
            {
                // Completed must be false before the copy starts, because progress updates are
                // ignored while it is true.
                Completed = false;
                // Only starts the copy; progress and the final result arrive through the two event
                // handlers subscribed above.
                _InstallerState.InstallerEngine.BeginCopyEnvironmentContent(sourcePath, destPath);
            }
            catch (Exception ex)
            {

                // A failed start marks the run complete, shows the error without awaiting the
                // dialog, removes the environment created in OnEnteringNode and jumps back to the
                // parent node.
                Completed = true;
                MugenDialogHelper.MugenDialog(Localization.InstallerViewModel_MugenAttention, Localization.InstallerViewModel_UnableToStartCopy + "\n" + ex.Message, true);
                DeleteFailedEnvironmentCopy();
                _appState.EnvironmentListChangeComplete();

                ParentStateMachine.TryGoToAsync(ParentNode);
                return;
            }
        }

        /// <summary>
        /// Undoes a copy in two independent steps, deleting the engine's environment record and
        /// then its folder on disk; each failure is only logged, so the second step runs even if
        /// the first fails.
        /// </summary>
        private void DeleteFailedEnvironmentCopy()
        {
            String destPath = Path.Combine(_CopySettings.DestinationRoot, _CopySettings.DestinationName);

            var result = _InstallerState.InstallerEngine.DeleteEnvironment(_CopySettings.DestinationName, _CopySettings.DestinationRoot);
            if (result.ResultType == RequestResult.Result.Failure)
            {
                Logger.Instance.Log(new InstallationEngineException("Unable to delete an environment that failed during copy."), true);
            }

            if (!Utils.SafeDirectoryDelete(destPath))
            {
                Logger.Instance.Log(new InstallationEngineException("Unable to delete the HDD files after a failed environment copy."), true);
            }
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            base.OnNodeExit(direction);

            _InstallerState.InstallerEngine.CopyProgressUpdate -= _engine_CopyProgressUpdate;
            _InstallerState.InstallerEngine.CopyEnvironmentContentCompleted -= _engine_CopyEnvironmentCompleted;
        }

        public override bool CanChangeSettings
        {
            get { return false; }
        }
        #endregion

        /// <summary>
        /// Name the node so the search system and have some visual feedback that the node is present.
        /// </summary>
        public override string Header
        {
            get { return Localization.Titles_BackingUpEnvironment; }
        }

        /// <summary>
        /// Marks the run complete at once, before the engine reports back, so OK and navigation
        /// enable immediately and later progress updates are dropped; a Cancelled result from the
        /// engine is cleaned up in the completion handler.
        /// </summary>
        private void cancelCopyProcess()
        {
            ProgressControlMessage = Localization.InstallerViewModel_Cancelling;

            //NOTE: This is sufficient to disble the cancel buttons on the page.
            _cancellingCopyProcess = true;

            _InstallerState.InstallerEngine.CancelCopyEnvironment();

            Completed = true;
            _appState.EnvironmentListChangeComplete();
        }

        private bool canCancelCopyProcess()
        {
            return (!_cancellingCopyProcess && !Completed);
        }



        /// <summary>
        /// Handles three outcomes: success only updates the message; Cancelled deletes the partial
        /// copy, requests two steps back and returns before the shared tail; any other result
        /// deletes the copy and reports obj.Message in the main UI and a popup.
        /// </summary>
        private void _engine_CopyEnvironmentCompleted(RequestResult obj)
        {
            ProgressControlBarValue = 0;
            ProgressControlBarVisible = false;

            if (obj.ResultType == RequestResult.Result.Success)
            {
                ProgressControlMessage = Localization.InstallerViewModel_CopyEnvironmentCompleted;
            }
            else if (obj.ResultType == RequestResult.Result.Cancelled)
            {
                this.DeleteFailedEnvironmentCopy();

                ParentStateMachine.TryGoPreviousAsync();
                ParentStateMachine.TryGoPreviousAsync();
                
                return;
            }
            else
            {
                ProgressControlMessage = Localization.InstallerViewModel_CopyEnvironmentFailed;
                this.DeleteFailedEnvironmentCopy();

                // Put the error message down in the main UI as well.
                _errorMessageHelper.SetErrorString(true, obj.Message, false);

                System.Action showError = () => { MessagePopup.ShowError(obj.Message); };

                // Dispatching keeps the popup on the UI thread whichever thread raises this event.
                _appState.UIDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, showError);
            }

            Completed = true;
            _appState.EnvironmentListChangeComplete();

            // Completed has changed, so commands re-query canExecute: cancel turns off and OK
            // turns on.
            RelayCommand.RefreshCanExecuteChanged();
        }

        private void _engine_CopyProgressUpdate(ProgressUpdateEventArgs obj)
        {
            // Updates apply only while the run is active, so a late event cannot overwrite the
            // final or cancelling message.
            if (!this.Completed)
            {
                this.ProgressControlBarValue = (uint)obj.Percentage;
                this.ProgressControlMessage = obj.Message;
            }
        }
    }
}
