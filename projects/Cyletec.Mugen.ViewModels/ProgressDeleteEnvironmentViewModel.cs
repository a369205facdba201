/*
 * Runs the wizard page that deletes one environment. On entry it awaits the environment service's
 * delete with a fresh cancellation token and passes itself as the progress sink, so Report updates
 * the bar and description. After the delete returns, the installation folder's existence decides
 * whether an error is shown. The page is then marked completed, and two follow-ups start without
 * waiting: an optional uninstall of leftover global packages and a background unpin. If the delete
 * throws, the user can retry a direct folder delete while the folder exists, then sees the error
 * and the wizard goes back. Completed gates navigation and the OK button.
 */
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.UI.Pinning;
using Cyletec.NDI.Utilities;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen
{
    public class ProgressDeleteEnvironmentViewModel : ProgressControlViewModel, IProgress<int, string>
    {
        /// <summary>
        /// Its installation path is checked after deletion to judge success and to drive the retry
        /// loop.
        /// </summary>
        private readonly IEnvironmentInfo _environment;

        /// <summary>
        /// Null until the first entry, which keeps the cancel button disabled. A new source is
        /// created on each entry.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>Contains the shared state between all the view models during the install process.</summary>
        private IInstallerState _InstallerState { get; set; }

        private readonly IEnvironmentService _environmentService;
        private readonly ISessionManager _sessionManager;
        private readonly IPinService _pinService;

        /// <summary>
        /// Only the installer state and the environment are checked for null. The three services
        /// are stored as given.
        /// </summary>
        public ProgressDeleteEnvironmentViewModel(IEnvironmentInfo EnvironmentToDelete, IInstallerState InstallerState, IEnvironmentService environmentService, ISessionManager sessionManager, IPinService pinService)
        {
            _environmentService = environmentService;
            _sessionManager = sessionManager;
            _pinService = pinService;
            // if any of the arguments are null we can't proceed
            if (InstallerState == null || EnvironmentToDelete == null)
            {
                throw new ArgumentNullException();
            }

            this._environment = EnvironmentToDelete;
            this._InstallerState = InstallerState;

            Button2Text = Localization.InstallerViewModel_OK;
            Button0Visibility = Visibility.Visible;
            Button1Visibility = Visibility.Hidden;
            Button2Visibility = Visibility.Visible;
            
            // Setting Cancelled already cancels the token through the overridden setter.
            // cancelDeleteProcess cancels again, which is a no-op on an already cancelled source,
            // and marks the page completed.
            Button0Command = new RelayCommand(() =>
            {
                Cancelled = true;
                cancelDeleteProcess();
                ParentStateMachine.TryGoPreviousAsync();
            }, canCancelDeleteProcess);
            // If environments remain in the engine's active context, the wizard steps back one
            // page. Otherwise the state machine starts over.
            Button2Command = new RelayCommand(() =>
            {
                Cancelled = false;
                if (_InstallerState.InstallerEngine.ActiveContext.Environments.Any())
                {
                    ParentStateMachine.TryGoPreviousAsync();
                    return;
                }
                ParentStateMachine.StartOver();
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

        /// <summary>
        /// Because this is async void, the wizard does not wait for the deletion, and all
        /// exceptions from the awaited calls are handled by the catch below.
        /// </summary>
        public override async void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);
            ProgressControlDescription = string.Empty;
            ProgressControlBarValue = 0;
            ProgressControlBarVisible = true;
            ProgressControlDescription = string.Format(Localization.InstallerViewModel_DeletingEnvironmentName, _environment.Name);

            ProgressControlHeader = Localization.InstallerViewModel_EnvironmentDelete;

            try
            {
                Completed = false;
                this._cancellationTokenSource = new CancellationTokenSource();

                IEnvironmentService environmentService = _environmentService;

                // Passing this routes progress to Report(int, string).
                await environmentService.DeleteEnvironmentAsync(this._environment, this._cancellationTokenSource.Token, this);

               
                // Success is always passed here. Whether the folder still exists decides the
                // message the user sees.
                await CompleteEnvironmentDeletionAsync(RequestResult.Success);
            }
            catch (Exception exc )
            {
                // The loop repeats while the folder exists. OK retries a direct delete, and Cancel
                // (or No) stops. The error message below is shown whichever way the loop ends.
                while (System.IO.Directory.Exists(_environment.GetInstallationPath()))
                {
                    PopupResult res = await PopupManager.Show(
                        Localization.InstallerViewModel_MugenAttention,
                        Localization.InstallerViewModel_RetryDeleteEnvironment,
                        PopupButtons.OKCancel,
                        PopupIcon.Warning
                    );

                    if ((res == PopupResult.Cancel) || (res == PopupResult.No))
                    {
                        break;  // Abort deletion, or don't retry 
                    }
                    else
                    {
                        // Retry deletion
                        Utils.SafeDirectoryDelete(_environment.GetInstallationPath());
                    }
                }
                await PopupManager.ShowMessage(Localization.InstallerViewModel_MugenAttention, Localization.InstallerViewModel_UnableToStartDelete + "\n" + exc.Message, PopupButtons.OK);
                Completed = true;
                // Completed is set before going back, because CanGoPrevious returns Completed.
                await base.ParentStateMachine.TryGoPreviousAsync();
            }
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            base.OnNodeExit(direction);
        }

        private void cancelDeleteProcess()
        {
            // Cancel may be requested before the token source exists.
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }

            Completed = true;
        }

        private bool canCancelDeleteProcess()
        {
            // The button is enabled only after entry has created a token, and only until it is
            // cancelled or the page completes.
            return _cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested && !Completed;
        }

        private async Task CompleteEnvironmentDeletionAsync(RequestResult obj)
        {
            // The bar is reset and hidden before the Cancelled check, so even a cancelled run
            // shows the finished display.
            ProgressControlBarValue = 0u;
            ProgressControlBarVisible = false;
            ProgressControlDescription = Localization.InstallerViewModel_DeleteEnvironmentCompleted;

            // A cancelled run skips the folder check, the completion flag and both cleanup steps.
            if (Cancelled)
            {
                return;
            }

            if (obj.ResultType == RequestResult.Result.Success)
            {
                if (!System.IO.Directory.Exists(_environment.GetInstallationPath()))
                {
                    ProgressControlDescription = Localization.InstallerViewModel_DeleteEnvironmentCompleted;
                }
            }

            // Whatever result was passed, a remaining folder shows an error, and completion and
            // cleanup still follow.
            if ( System.IO.Directory.Exists(_environment.GetInstallationPath()))
            {
                await PopupManager.ShowError(Localization.InstallerViewModel_DeleteEnvironmentFailed);
            }

            // Set before the cleanup steps start, so OK and navigation become available right
            // away.
            Completed = true;

            // after removing an environment, packages installed globally can be left "orphan" (installed on machine but installer has no entry in registry about it)
            UninstallGlobalPackages();

            //After the environment is deleted we check if there are still pinned sim cards and unpin them
            UninstallPins();
        }

        private void UninstallPins()
        {
            // UnpinInvalidPins runs on the thread pool and is not awaited, so this method returns
            // immediately.
            Task.Run(() =>
            {
                _pinService.UnpinInvalidPins();
            });
        }

        /// <summary>
        /// This method is async void and is not awaited by its caller. Errors are caught here and
        /// shown in a popup.
        /// </summary>
        private async void UninstallGlobalPackages()
        {
            try
            {
                // A fresh engine is created so its active context reflects the state after
                // deletion. The selected environment is cleared because it no longer exists.
                _InstallerState.InstallerEngine = _sessionManager.Current.CreateInstallerEngine();
                _InstallerState.SelectedEnvironmentInstance = null;
                // get all globally installed releases that are not bundled with the product
                var globalPackagesInstalled = _InstallerState.InstallerEngine.ActiveContext.Releases.Where(r => r.IsGlobal && r.InstallationRecorded && r.Family != null && !r.Family.IsNDIComponent());

                // if we don't have any environments left, the only globals installed should be the ones bundled with the product (ndp-tool, ndp-cli)
                // if there are others, they can be removed
                if (!_InstallerState.InstallerEngine.ActiveContext.Environments.Any() && globalPackagesInstalled.Any())
                {
                    // Each package name goes on its own line. For example, two packages give two
                    // lines inserted into the prompt.
                    var sb = new StringBuilder();

                    foreach (var package in globalPackagesInstalled)
                    {
                        sb.AppendLine(package.Name);
                    }

                    var popupResult = await PopupManager.ShowMessage(Localization.InstallerViewModel_MugenAttention, string.Format(Localization.InstallerViewModel_MsgBoxDeleteGlobalPackages,sb.ToString()), PopupButtons.YesNo);

                    // if the user clicked yes
                    if (popupResult == PopupResult.Yes)
                    {
                        // mark all the products for uninstall
                        globalPackagesInstalled.ForEach(p => p.Family.Action = InstallerAction.Uninstall);

                        // do not query for dependencies installation, since everything is going to be uninstalled
                        _InstallerState.InstallerEngine.RequireDependencyValidation = false;

                        // After each package's family is marked for uninstall and dependency
                        // validation is turned off, the wizard jumps to the releases page.
                        InstallReleasesControlViewModel select = ViewModelFactory.GetWizardNode<InstallReleasesControlViewModel>();
                        await base.ParentStateMachine.TryGoToAsync(select);
                    }
                }
            }
            catch (Exception ex)
            {
                await PopupManager.ShowError(ex);
            }
        }

        void _engine_ReleaseProgressUpdate(object sender, InstallerUpdateEventArgs args)
        {
            // Null arguments are ignored. Otherwise the package's progress is copied to the bar.
            if (args != null)
            {
                ProgressControlBarValue = args.Package.Progress;
            }
        }

        void _engine_DeleteProgressUpdate(ProgressUpdateEventArgs obj)
        {
            // Updates are dropped once Completed is set, as in the completion display.
            if (!Completed)
            {
                ProgressControlBarValue = obj.Percentage;
                ProgressControlDescription = obj.Message;
            }
        }

        /// <summary>
        /// Handles the progress notification from the engine
        /// </summary>
        /// <param name="message">The descriptive message about the progress</param>
        /// <param name="percentage">The percentage completed from 0-100</param>
        public void Report(int percentage, string message)
        {
            // The percentage is expected in 0-100 and is cast to the bar's unsigned type.
            ProgressControlBarValue = (uint)percentage;
            ProgressControlDescription = message;
        }

        /// <summary>
        /// Handles the progress notification from the engine
        /// </summary>
        /// <param name="message">The descriptive message about the progress</param>
        public void Report(string message)
        {}

        public override string Header
        {
            get { return Localization.InstallerViewModel_EnvironmentDelete; }
        }

        /// <summary>
        /// Settings cannot be changed while this page is shown.
        /// </summary>
        public override bool CanChangeSettings { get { return false; } }

        public override bool Cancelled
        {
            get
            {
                return base.Cancelled;
            }
            set
            {
                base.Cancelled = value;
                // Setting true cancels a token that already exists. Setting false leaves the token
                // as it is.
                if (_cancellationTokenSource != null && value)
                    _cancellationTokenSource.Cancel();
            }
        }
    }
}
