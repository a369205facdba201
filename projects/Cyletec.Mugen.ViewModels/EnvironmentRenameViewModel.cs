/*
 * Lets the user edit the root folder and name of the selected environment, validates them on every
 * change, and hands the resulting path to `EnvironmentRenameProgressViewModel`. Both property
 * setters call `UpdateEnvironmentNamingErrors`. It checks path length against the installed
 * releases through an installer engine created on node entry, then asks the environment service to
 * validate name and location and stores the messages in two error properties. Those errors feed
 * `IDataErrorInfo`, `DestinationPath` and `CanGoNext`, which also requires the input to differ
 * from the originals. `RenameEnvironment` builds the progress view model, sets its `RenamePath` to
 * `NewPath`, and navigates to it.
 */
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    public class EnvironmentRenameViewModel : InstallerWizardControlViewModelBase, IDataErrorInfo {
        private NDIObservableCollection<String> _installRootMRUs = null;
        private readonly IInstallerState _installerState;
        /// <summary>
        /// The originals are captured at construction and used by `Reset` and `InputChanged`.
        /// </summary>
        private readonly String _originalInstallRoot;
        private readonly String _originalEnvironmentName;
        private readonly IRecorderService _recorderService;
        private bool _inProgress = false;
        /// <summary>
        /// Null until `OnNodeEntered`, so validations that run earlier skip the path-length check.
        /// </summary>
        private IInstallerEngine _installerEngine;
        private IEnvironmentService _environmentService;
        private ISessionManager _sessionManager;

        public ICommand _renmameEnvironmentCommand;
        private ICommand _resetCommand = null;
        private String _EnvironmentInstallRoot = string.Empty;
        private String _EnvironmentName = string.Empty;
        private String _EnvironmentNamingError = string.Empty;
        private String _EnvironmentLocationError = string.Empty;

        public EnvironmentRenameViewModel(
            IInstallerState installerState,
            IEnvironmentService environmentService, 
            IRecorderService recorderService,
            ISessionManager sessionManager)
            : base(installerState)
        {
            _installerState = installerState;
            _environmentService = environmentService;
            _recorderService = recorderService;

            // Right-to-left assignment stores the original first, then passes the value through
            // the setter, which normalizes and validates it.
            EnvironmentInstallRoot = _originalInstallRoot = installerState.NewEnvironmentDetails.Root;
            EnvironmentName = _originalEnvironmentName = installerState.NewEnvironmentDetails.Name;
            _sessionManager = sessionManager;
        }

        public bool EnvironmentDataError
        {
            get
            {
                return !string.IsNullOrEmpty(EnvironmentLocationError) || !string.IsNullOrEmpty(EnvironmentNamingError);
            }
        }

        public String EnvironmentNamingError
        {
            get { return _EnvironmentNamingError; }
            // `DestinationPath` and `EnvironmentDataError` are notified too, because both are
            // derived from the error text.
            private set { _EnvironmentNamingError = value; OnPropertyChanged("EnvironmentNamingError"); OnPropertyChanged("DestinationPath"); OnPropertyChanged("EnvironmentDataError"); }
        }

        public String EnvironmentLocationError
        {
            get { return _EnvironmentLocationError; }
            private set { _EnvironmentLocationError = value; OnPropertyChanged("EnvironmentLocationError"); OnPropertyChanged("DestinationPath"); OnPropertyChanged("EnvironmentDataError"); }
        }

        /// <summary>
        /// Shows the naming error first, then the location error, and the combined path only when
        /// both are empty. If `Path.Combine` throws, for example on a null part, it returns an
        /// empty string.
        /// </summary>
        public String DestinationPath {
            get {
                if (!string.IsNullOrEmpty(EnvironmentNamingError))
                {
                    return EnvironmentNamingError;
                }
                else if (!string.IsNullOrEmpty(EnvironmentLocationError))
                {
                    return EnvironmentLocationError;
                }
                
                string result = string.Empty;
                try
                {
                    result = Path.Combine(EnvironmentInstallRoot, EnvironmentName);
                }
                catch (Exception)
                {                    
                }

                return result;
            }
        }

        /// <summary>
        /// Built once on first read, with the current root placed first and duplicates removed
        /// keeping the first occurrence. For example, root `C:\A` with past `[C:\B, C:\A]` gives
        /// `[C:\A, C:\B]`. Later root changes do not rebuild the cached list.
        /// </summary>
        public NDIObservableCollection<String> InstallRootMRUs
        {
            get
            {
                if (_installRootMRUs == null)
                {
                    var pastPaths = InstallerState.InstallRootMRUs?.ToList();
                    if (pastPaths == null || !pastPaths.Any())
                    {
                        _installRootMRUs = new NDIObservableCollection<String>(
                            new[] { EnvironmentInstallRoot });
                    }
                    else
                    {
                        // Always insert the current path
                        pastPaths.Insert(0, EnvironmentInstallRoot);
                        _installRootMRUs = new NDIObservableCollection<String>(pastPaths.Distinct());
                    }
                    // Bindings re-read the root once the list exists.
                    OnPropertyChanged("EnvironmentInstallRoot");
                }

                return _installRootMRUs;
            }
        }

        public String EnvironmentInstallRoot
        {
            get { return _EnvironmentInstallRoot; }
            set
            {
                if (_EnvironmentInstallRoot == null)
                {
                    return;
                }

                // The stored value is the one returned by `TrimTrailingDirectorySeparator`, so
                // comparisons with the original and all path combining use that form.
                _EnvironmentInstallRoot = value.TrimTrailingDirectorySeparator();

                // Validation runs before the notifications, so bound error state is already
                // current when the UI re-reads.
                UpdateEnvironmentNamingErrors();

                OnPropertyChanged("EnvironmentInstallRoot");
                // The name is notified as well, because the indexer errors for either field can
                // change when the root changes.
                OnPropertyChanged("EnvironmentName");
                OnPropertyChanged("EnvironmentDataError");
                OnPropertyChanged("IsMoveRequired");
            }
        }

        public String EnvironmentName
        {
            get { return _EnvironmentName; }
            set
            {
                _EnvironmentName = value;
                UpdateEnvironmentNamingErrors();

                OnPropertyChanged("EnvironmentName");
                OnPropertyChanged("EnvironmentInstallRoot");
                OnPropertyChanged("EnvironmentDataError");
                OnPropertyChanged("IsMoveRequired");
            }
        }

        public String OriginalPath
        {
            get { return Path.Combine(_installerState.NewEnvironmentDetails.Root, _installerState.NewEnvironmentDetails.Name); }
        }

        public String NewPath
        {
            get { return Path.Combine(EnvironmentInstallRoot, EnvironmentName); }
        }

        /// <summary>
        /// `String.Equals` is ordinal and case-sensitive, so a change of letter case alone counts
        /// as a change.
        /// </summary>
        public Boolean EnvironmentNameChanged
        {
            get { return !NewPath.Equals(OriginalPath); }
        }

        /// <summary>
        /// True only when the new and original paths are on different volumes and no validation
        /// error is present.
        /// </summary>
        public Boolean IsMoveRequired
        {
            get { return !FileSystemUtils.IsDirectoryOnSameVolume(NewPath, OriginalPath) && !EnvironmentDataError; }
        }

        public Boolean IsInProgress
        {
            get { return _inProgress; }
            private set
            {
                _inProgress = value;
                OnPropertyChanged("IsInProgress");
                OnPropertyChanged("Instruction");
            }
        }

        /// <summary>
        /// Scans every platform and returns true on the first whose default environment has the
        /// selected environment's Id. Platforms without a default are skipped.
        /// </summary>
        public Boolean IsDefaultEnvironment
        {
            get {

                IRecorderService rService = _recorderService;

                foreach (IPlatform platform in rService.Platforms)
                {
                    IEnvironmentInfo defaultEnvironment;
                    if (rService.TryGetDefaultEnvironment(platform, out defaultEnvironment))
                    {
                        if (defaultEnvironment.Id == _installerState.SelectedEnvironmentInstance.Id)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        public ICommand RenameEnvironmentCommand
        {
            get
            {
                if (_renmameEnvironmentCommand == null)
                {
                    // Enablement follows the state machine's `CanGoNext`, so the button obeys the
                    // same rules as the wizard's Next.
                    _renmameEnvironmentCommand = new RelayCommand(
                        RenameEnvironment,
                        () => ParentStateMachine.CanGoNext);
                }
                return _renmameEnvironmentCommand;
            }
        }
        
        /// <summary>
        /// `async void`, so failures while creating the view model or navigating are caught here
        /// and shown in a popup.
        /// </summary>
        public async void RenameEnvironment()
        {
            try
            {
                EnvironmentRenameProgressViewModel renameProgressViewModel = ViewModelFactory.GetViewModel<EnvironmentRenameProgressViewModel>();
                // Set before navigating, because the progress view model reads `RenamePath` when
                // its node is entered.
                renameProgressViewModel.RenamePath = NewPath;
                
                await ParentStateMachine.TryGoToAsync(renameProgressViewModel);
            }
            catch (Exception e)
            {
                await PopupManager.ShowError(e);
            }            
        }

        public ICommand ResetCommand
        {
            get { return _resetCommand ?? (_resetCommand = new RelayCommand(Reset)); }
        }

        /// <summary>
        /// Goes through both setters, so the values are normalized, revalidated and re-notified.
        /// </summary>
        private void Reset()
        {
            EnvironmentInstallRoot = _originalInstallRoot;
            EnvironmentName        = _originalEnvironmentName;
        }

        private bool InputChanged
        {
            get { return !EnvironmentInstallRoot.Equals(_originalInstallRoot) || !EnvironmentName.Equals(_originalEnvironmentName); }
        }

        public override string ViewTypeName => "Cyletec.Mugen.Views.EnvironmentRenameControl";

        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);
            AppContext.UICultureChanged += OnUICultureChanged;
            // A fresh engine is created on each entry, which enables the path-length check in
            // validation.
            _installerEngine = _sessionManager.Current.CreateInstallerEngine();
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            base.OnNodeExit(direction);

            // Pairs with the subscription in `OnNodeEntered`, so repeated entries do not stack
            // duplicate handlers.
            AppContext.UICultureChanged -= OnUICultureChanged;
        }

        private void OnUICultureChanged(object sender, EventArgs e)
        {
            // The error messages are localized text, so they are rebuilt in the new culture.
            UpdateEnvironmentNamingErrors();
        }
        public override bool CanGoPrevious => !IsInProgress;

        /// <summary>
        /// Requires both fields to be non-empty, no validation error, and a difference from the
        /// original values.
        /// </summary>
        public override bool CanGoNext => !String.IsNullOrEmpty(EnvironmentName) && !String.IsNullOrEmpty(EnvironmentInstallRoot) && !EnvironmentDataError && InputChanged;

        public override async Task<bool> OnEnteringNode(WizardDirection direction)
        {
            if (direction == WizardDirection.Forward)
            {
                // A forward entry revalidates and then clears the naming error, so the page does
                // not open showing a name message; any location error remains.
                UpdateEnvironmentNamingErrors();
                EnvironmentNamingError = string.Empty;
            }
            
            return await base.OnEnteringNode(direction);
        }

        public override async Task<bool> OnExitingNode(WizardDirection direction)
        {
            return await base.OnExitingNode(direction);
        }

        public override string Header => Localization.Labels_RenameEnvironment;

        public override string Instruction => Localization.Instructions_EnvironmentRename;
    
        /// <summary>
        /// There is no object-level error, since errors are reported per field through the indexer.
        /// </summary>
        public string Error => string.Empty;

        /// <summary>
        /// Maps bound property names to their messages, and any other name returns null, meaning no
        /// error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "EnvironmentName":
                        return EnvironmentNamingError;
                    case "EnvironmentInstallRoot":
                        return EnvironmentLocationError;
                    default:
                        return null;
                }
            }
        }

        private void UpdateEnvironmentNamingErrors()
        {
            // With unchanged input the method returns at once, leaving any existing messages as
            // they were.
            if (!InputChanged)
            {
                return;
            }

            if (_installerEngine != null)
            {
                var path = Path.Combine(EnvironmentInstallRoot, EnvironmentName);
                // Any non-`Success` result sets only the location error and returns, so the
                // service validations are skipped and the naming error keeps its previous value.
                var result = _installerEngine.CheckMaxPathOverflowInPackageList(path, _installerState.SelectedEnvironmentInstance.InstalledReleases);
                if (result != RequestResult.Success)
                {
                    EnvironmentLocationError = Localization.InstallerModel_RenamePathOverflow;
                    return;
                }
            }

            var namingError = NamingValidationResult.Success;
            var locationError = NamingValidationResult.Success;
            // `.Result` blocks the calling thread until each async validation finishes.
            namingError = _environmentService.ValidateNewEnvironmentNamingAsync(EnvironmentInstallRoot, EnvironmentName, false).Result;
            locationError = _environmentService.ValidateNewEnvironmentLocationAsync(EnvironmentInstallRoot, false).Result;

            // Both errors are cleared first, which raises their notifications, so only the
            // outcomes below remain visible.
            EnvironmentNamingError = null;
            EnvironmentLocationError = null;

            // When both results are `Success`, nothing is set. If both share a non-success type,
            // only one message is shown: the naming message when that type is `NamingError`,
            // otherwise the location message.
            if (namingError.ErrorType == locationError.ErrorType && namingError.ErrorType == InstallationNamingErrorType.Success)
            {
                return;
            }
            else
            {
                if (namingError.ErrorType == locationError.ErrorType)
                {
                    if (namingError.ErrorType == InstallationNamingErrorType.NamingError)
                    {
                        EnvironmentNamingError = namingError.LocalizedErrorMessage;
                        return;
                    }
                    else
                    {
                        EnvironmentLocationError = locationError.LocalizedErrorMessage;
                        return;
                    }
                }

                // When the types differ, each non-success result fills its own field. For example,
                // naming `NamingError` with location `Success` sets only the naming error.
                if (namingError.ErrorType != InstallationNamingErrorType.Success)
                {
                    EnvironmentNamingError = namingError.LocalizedErrorMessage;
                }
                if (locationError.ErrorType != InstallationNamingErrorType.Success)
                {
                    EnvironmentLocationError = locationError.LocalizedErrorMessage;
                }
            }
        }
    }
}
