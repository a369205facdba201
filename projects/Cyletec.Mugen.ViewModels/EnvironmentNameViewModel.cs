/*
 * Wizard page where the user picks a root folder and a name for a new environment, checks both
 * through the environment service and shows the results to WPF bindings through IDataErrorInfo and
 * change events. Every change to the root or name, and every UI culture change while the page is
 * shown, reruns UpdateNewEnvironmentNamingErrors. Its two error properties drive
 * EnvironmentDataError, NewEnvironmentError and CanGoNext. Entering forward resets the fields from
 * the recent roots list or a system-drive default. Exiting forward revalidates, stores root and
 * name in the shared installer state and, for the "Documents" toolset option, creates and
 * activates the environment at once.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen
{
    public class EnvironmentNameViewModel : InstallerWizardControlViewModelBase, IDataErrorInfo
    {
        private NDIObservableCollection<string> _installRootMRUs;
        /// <summary>
        /// While true, the root, name and location-error setters do nothing; it is set at the start
        /// of OnExitingNode and cleared by OnEnteringNode or when an exit is refused.
        /// </summary>
        private volatile bool _exiting;
        private string _fullInstallationFolder = string.Empty;
        private string _newEnvironmentInstallRoot = string.Empty;
        private string _newEnvironmentName = string.Empty;
        private string _newEnvironmentNamingError = string.Empty;
        private string _newEnvironmentLocationError = string.Empty;
        private IEnvironmentService _environmentService;
        private ISessionManager _sessionManager;

        public EnvironmentNameViewModel(IInstallerState installerState, IEnvironmentService environmentService,
            ISessionManager sessionManager)
            : base(installerState)
        {
            _environmentService = environmentService;
            _sessionManager = sessionManager;
        }

        /// <summary>
        /// Runs both service checks synchronously by blocking on .Result and turns their error
        /// types into at most one message per field. Both Good gives no message. The same non-Good
        /// type gives one message: the naming error for GameTitleAlreadyExists, the location error
        /// for anything else. Different types make each non-Good check show its own message; for
        /// example, naming GameTitleAlreadyExists with location Good shows only the naming error.
        /// </summary>
        private void UpdateNewEnvironmentNamingErrors()
        {
            var name = NewEnvironmentInstallRoot;
            var title = NewEnvironmentName;

            // The naming check gets both the root and the environment name, while the location
            // check gets only the root.
            var nameCheck = _environmentService.ValidateNewEnvironmentNamingAsync(name, title, false).Result;
            var locationCheck = _environmentService.ValidateNewEnvironmentLocationAsync(name, false).Result;

            //If both name and installation location checks have the same result both types of errors stay hidden.
            NewEnvironmentNamingError = null;
            // This assignment is dropped while _exiting is set, so during OnExitingNode the
            // previous location error stays.
            NewEnvironmentLocationError = null;

            if (nameCheck.ErrorType == locationCheck.ErrorType &&
                nameCheck.ErrorType == InstallationNamingErrorType.Good)
            {
                return;
            }

            //If both name and installation location checks have the same (negative) result -
            //only name errors are displayed (HTK Client)
            if (nameCheck.ErrorType == locationCheck.ErrorType)
            {
                if (nameCheck.ErrorType == InstallationNamingErrorType.GameTitleAlreadyExists)
                {
                    NewEnvironmentNamingError = nameCheck.LocalizedErrorMessage;
                }
                else
                {
                    NewEnvironmentLocationError = locationCheck.LocalizedErrorMessage;
                }
            }

            //If both name and installation location checks have different results -  
            //both types of errors are displayed (Mugen)
            else
            {
                if (nameCheck.ErrorType != InstallationNamingErrorType.Good)
                {
                    NewEnvironmentNamingError = nameCheck.LocalizedErrorMessage;
                }

                if (locationCheck.ErrorType != InstallationNamingErrorType.Good)
                {
                    NewEnvironmentLocationError = locationCheck.LocalizedErrorMessage;
                }
            }
        }

        /// <summary>
        /// True when either field holds a message; CanGoNext blocks on it.
        /// </summary>
        [TelemetryIgnore]
        public bool EnvironmentDataError
            => !string.IsNullOrEmpty(NewEnvironmentLocationError) || !string.IsNullOrEmpty(NewEnvironmentNamingError);

        [TelemetryIgnore]
        public string NewEnvironmentNamingError
        {
            get { return _newEnvironmentNamingError; }
            // Also raises change events for the two properties derived from this one, so bound
            // views refresh the combined message and the error flag.
            private set
            {
                _newEnvironmentNamingError = value;
                OnPropertyChanged(nameof(NewEnvironmentNamingError));
                OnPropertyChanged(nameof(NewEnvironmentError));
                OnPropertyChanged(nameof(EnvironmentDataError));
            }
        }

        /// <summary>
        /// Single line for the view, where the naming error wins over the location error. With
        /// neither, it shows the resulting folder; for example, root "C:\Cyletec" and name "Dev"
        /// give "C:\Cyletec\Dev".
        /// </summary>
        [TelemetryIgnore]
        public string NewEnvironmentError
        {
            get
            {
                if (!string.IsNullOrEmpty(NewEnvironmentNamingError))
                {
                    return NewEnvironmentNamingError;
                }
                else if (!string.IsNullOrEmpty(NewEnvironmentLocationError))
                {
                    return NewEnvironmentLocationError;
                }
                else
                {
                    string s = string.Empty;
                    // If Path.Combine throws, for example on a null part, the empty string is
                    // shown instead.
                    try
                    {
                        s = Path.Combine(NewEnvironmentInstallRoot, NewEnvironmentName);
                    }
                    catch (Exception)
                    {
                    }
                    return s;
                }
            }
        }

        [TelemetryIgnore]
        public NDIObservableCollection<string> InstallRootMRUs
        {
            get
            {
                // Loaded lazily from the installer state on first read. That first read also
                // preselects the most recent root by writing the backing field directly, which
                // skips trimming and validation, and then announces the root change.
                if (_installRootMRUs == null)
                {
                    _installRootMRUs = InstallerState.InstallRootMRUs;
                    if (_installRootMRUs.Count > 0)
                    {
                        _newEnvironmentInstallRoot = _installRootMRUs[0];
                    }

                    OnPropertyChanged(nameof(NewEnvironmentInstallRoot));
                }

                return _installRootMRUs;
            }
        }

        [TelemetryIgnore]
        public string NewEnvironmentInstallRoot
        {
            get { return _newEnvironmentInstallRoot; }
            set
            {
                // Writes are ignored while exiting, and also while the backing field is null.
                if (_newEnvironmentInstallRoot == null || _exiting)
                {
                    return;
                }

                // The trailing separator is removed so "C:\Cyletec\" and "C:\Cyletec" validate and
                // combine the same way.
                _newEnvironmentInstallRoot = value.TrimTrailingDirectorySeparator();
                // Validation runs before the change events, so listeners that read the error
                // properties already see the new results.
                UpdateNewEnvironmentNamingErrors();
                OnPropertyChanged(nameof(NewEnvironmentInstallRoot));
                // The name is announced too, because the naming check depends on the root as well.
                OnPropertyChanged(nameof(NewEnvironmentName));
                OnPropertyChanged(nameof(EnvironmentDataError));
            }
        }

        [TelemetryIgnore]
        public string NewEnvironmentName
        {
            get { return _newEnvironmentName; }
            set
            {
                // Unlike the root, the name is stored as given, without trimming; it follows the
                // same validate-then-notify order.
                if (_exiting)
                {
                    return;
                }

                _newEnvironmentName = value;
                UpdateNewEnvironmentNamingErrors();
                OnPropertyChanged(nameof(NewEnvironmentName));
                OnPropertyChanged(nameof(NewEnvironmentInstallRoot));
                OnPropertyChanged(nameof(EnvironmentDataError));
            }
        }

        [TelemetryIgnore]
        public string NewEnvironmentLocationError
        {
            get { return _newEnvironmentLocationError; }
            private set
            {
                // Only this error setter honours _exiting; the naming error setter always applies
                // its value.
                if (_exiting)
                {
                    return;
                }

                _newEnvironmentLocationError = value;
                OnPropertyChanged(nameof(NewEnvironmentLocationError));
                OnPropertyChanged(nameof(NewEnvironmentError));
                OnPropertyChanged(nameof(EnvironmentDataError));
            }
        }


        public override string ViewTypeName => "Cyletec.Mugen.Views.EnvironmentNameControl";

        /// <summary>
        /// Subscribes to culture changes only while the page is shown, so the localized error
        /// messages are rebuilt in the new language. OnNodeExit removes the handler; each entry
        /// must be paired with an exit, or the handler runs once per extra subscription.
        /// </summary>
        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);
            AppContext.UICultureChanged += OnUICultureChanged;
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            base.OnNodeExit(direction);
            AppContext.UICultureChanged -= OnUICultureChanged;
        }

        private void OnUICultureChanged(object sender, EventArgs e)
        {
            UpdateNewEnvironmentNamingErrors();
        }

        /// <summary>
        /// Next needs a non-empty name and root and no message in either error field.
        /// </summary>
        public override bool CanGoNext
            => !string.IsNullOrEmpty(NewEnvironmentName) && !string.IsNullOrEmpty(NewEnvironmentInstallRoot) &&
               !EnvironmentDataError;

        /// <summary>
        /// Clears _exiting first so the setters work again after a previous exit. Only forward
        /// entry resets the page; coming back keeps the earlier root and name.
        /// </summary>
        public override async Task<bool> OnEnteringNode(WizardDirection direction)
        {
            _exiting = false;
            if (direction == WizardDirection.Forward)
            {
                var releases = _sessionManager.Current.GetManifest().Releases;
                var anySDK = releases.Any(r => r.IsSDK);
                // When no release in the manifest is an SDK, the user is warned and entry is
                // refused.
                if (!anySDK)
                {
                    await PopupManager.Show(Localization.InstallerViewModel_MugenAttention,
                        Localization.InstallerViewModel_NoExperiencesInManifest, PopupButtons.OK, PopupIcon.Warning);
                    return false;
                }

                // Also fills the lazy InstallRootMRUs cache, so its getter will not preselect a
                // root again later.
                _installRootMRUs = InstallerState.InstallRootMRUs;
                if (_installRootMRUs.Count > 0)
                {
                    _newEnvironmentInstallRoot = _installRootMRUs[0];
                }
                else
                {
                    // With no recent roots, the default is "Cyletec" on the system drive root,
                    // e.g. "C:\Cyletec" (Mono has no system folder: the root of the file system).
                    var systemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    _newEnvironmentInstallRoot = Path.Combine(
                        Path.GetPathRoot(systemFolder.Length > 0 ? systemFolder : Path.GetFullPath("/")), "Cyletec");
                }

                try
                {
                    // A name kept from an earlier visit is dropped if that folder already exists
                    // under the chosen root, or if the check throws.
                    if (!string.IsNullOrEmpty(_newEnvironmentInstallRoot) &&
                        !string.IsNullOrEmpty(_newEnvironmentName) &&
                        FileSystemUtils.DirectoryExists(Path.Combine(_newEnvironmentInstallRoot, _newEnvironmentName)))
                    {
                        _newEnvironmentName = string.Empty;
                    }
                }
                catch
                {
                    _newEnvironmentName = string.Empty;
                }

                // Errors from an earlier visit are cleared, and any environment selected earlier
                // is unset.
                NewEnvironmentNamingError = null;
                NewEnvironmentLocationError = null;
                InstallerState.SelectedEnvironmentInstance = null;
            }

            return await base.OnEnteringNode(direction);
        }

        public override async Task<bool> OnExitingNode(WizardDirection direction)
        {
            // Set before validation so the root and name cannot change while leaving; it stays set
            // after a successful exit until the next OnEnteringNode.
            _exiting = true;
            // Backward moves and start-over skip validation and saving.
            if (direction == WizardDirection.Forward && ParentStateMachine != null &&
                !ParentStateMachine.IsStartingOver)
            {
                //Need this if user clicks Next after entering invalid characters. In this case
                //Next button is enabled but we need error panel displayed to let the user know that
                //they have to either fix the error or escape out of wizard
                UpdateNewEnvironmentNamingErrors();

                if (!CanGoNext)
                {
                    // Clearing the flag on refusal lets the user keep editing on this page.
                    _exiting = false;
                    return false;
                }

                // Details are created on first use and then updated in place, so values set
                // elsewhere, such as ToolsetOption, survive.
                if (InstallerState.NewEnvironmentDetails == null)
                {
                    InstallerState.NewEnvironmentDetails = new NewEnvironmentDetails();
                }

                InstallerState.NewEnvironmentDetails.Name = NewEnvironmentName;
                InstallerState.NewEnvironmentDetails.Root = NewEnvironmentInstallRoot;
                // For the Documents toolset option, the environment is created here, added to the
                // engine's active context and made current. CompatibleBundles is reset before
                // package selection runs.
                if (InstallerState.NewEnvironmentDetails.ToolsetOption?.Name == "Documents")
                {
                    var env = _environmentService.CreateEnvironment(InstallerState.NewEnvironmentDetails);
                    InstallerState.SelectedEnvironmentInstance = env;
                    InstallerState.InstallerEngine.ActiveContext.AddEnvironment(env);
                    InstallerState.InstallerEngine.SetEnvironment(env);
                    InstallerState.CompatibleBundles = null;
                    await InstallerState.SelectPackagesAsync();
                }
            }

            return await base.OnExitingNode(direction);
        }

        public override IMugenStateMachineNode GetNextStep()
        {
            // Branches on the same Documents check as OnExitingNode: Documents leads to advanced
            // selection and anything else to bundle selection. It reads NewEnvironmentDetails
            // without a null check, so it relies on a forward exit having stored it.
            if (InstallerState.NewEnvironmentDetails.ToolsetOption?.Name == "Documents")
            {
                return ViewModelFactory.GetWizardNode<AdvancedSelectionViewModel>();
            }

            return ViewModelFactory.GetWizardNode<BundleSelectionViewModel>();
        }

        public override string Header => Localization.Labels_ChooseLocation;
        public override string Instruction => Localization.Instructions_EnvironmentName;

        /// <summary>
        /// IDataErrorInfo reports no object-level error here; per-field messages come from the
        /// indexer.
        /// </summary>
        [TelemetryIgnore]
        public string Error => string.Empty;

        /// <summary>
        /// Maps bound property names to their error text; any other name yields null, meaning no
        /// error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "NewEnvironmentName":
                        return NewEnvironmentNamingError;
                    case "NewEnvironmentInstallRoot":
                        return NewEnvironmentLocationError;
                }

                return null;
            }
        }
    }
}
