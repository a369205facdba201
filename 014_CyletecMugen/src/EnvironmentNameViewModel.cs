using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Configuration;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    public class EnvironmentNameViewModel : InstallerWizardControlViewModelBase, IDataErrorInfo
    {
        private NDISynchronizedObservableCollection<String> _installRootMRUs;
        private volatile Boolean _exiting;

        private String _fullInstallationFolder = String.Empty;

        /// <summary>
        /// This is where the environment should be installed
        /// </summary>
        private String _newEnvironmentInstallRoot = String.Empty;

        private String _newEnvironmentName          = String.Empty;
        private String _newEnvironmentNamingError   = String.Empty;
        private String _newEnvironmentLocationError = String.Empty;

        public EnvironmentNameViewModel(InstallerState InstallerState, IUIApplicationState state) : base(InstallerState, state)
        {

        }

        /// <summary>
        /// Updates the name and root folder errors, if any.
        /// </summary>
        private void UpdateNewEnvironmentNamingErrors()
        {
            String fullInstallationFolder = NewEnvironmentInstallRoot;
            String envName                = NewEnvironmentName;

            NamingValidationResult namingValidation  = String.Empty;
            NamingValidationResult locationValidation = String.Empty;

            // The validators are awaited synchronously with .Result, so the calling thread blocks
            // until both checks finish; this runs on every keystroke bound to the name or root and
            // on each culture change.
            namingValidation   = EnvironmentInfo.ValidateNewEnvironmentNamingAsync(fullInstallationFolder, envName, allowOverwrite: false).Result;
            locationValidation = EnvironmentInfo.ValidateNewEnvironmentLocationAsync(fullInstallationFolder, allowOverwrite: false).Result;

            // Both errors are cleared before being reassigned, so a message from an earlier check
            // never survives a check that no longer reports it.
            NewEnvironmentNamingError   = null;
            NewEnvironmentLocationError = null;

            // Both results report None, so the two errors stay null and the step is free to move
            // on.
            if (namingValidation.ErrorType == locationValidation.ErrorType
                && namingValidation.ErrorType == InstallationNamingErrorType.None)
            {
                return;
            }

            // IMPORTANT: When there are 2 errors, the error messages will be similar and can be confusing, special
            // casing is needed to make sure the displayed error messages are logical
            if (namingValidation.ErrorType == locationValidation.ErrorType)
            {
                // When both checks return the same error type, only one message is shown. An
                // invalid name goes under the name field; any other shared type goes under the
                // location field, so the same text never appears twice.
                if (namingValidation.ErrorType == InstallationNamingErrorType.InvalidEnvName)
                {
                    NewEnvironmentNamingError = namingValidation.LocalizedErrorMessage;
                }
                else
                {
                    NewEnvironmentLocationError = locationValidation.LocalizedErrorMessage;
                }
            }
            else
            {
                // different errors, assign the error individually

                if (namingValidation.ErrorType != InstallationNamingErrorType.None)
                {
                    NewEnvironmentNamingError  = namingValidation.LocalizedErrorMessage;
                }

                if (locationValidation.ErrorType != InstallationNamingErrorType.None)
                {
                    NewEnvironmentLocationError  = locationValidation.LocalizedErrorMessage;
                }
            }
        }

        #region IDataErrorInfo properties

        /// <summary>
        /// Whether there are errors in the environment locaitno or name.
        /// </summary>
        [TelemetryIgnore]
        public Boolean EnvironmentDataError
        {
            // The step counts as faulty when either message is non-empty; null and empty both read
            // as no error.
            get { return !String.IsNullOrEmpty(NewEnvironmentLocationError) || !String.IsNullOrEmpty(NewEnvironmentNamingError); }
        }

        /// <summary>
        /// Gets any error associated with environment naming.
        /// </summary>
        [TelemetryIgnore]
        public String NewEnvironmentNamingError
        {
            get { return _newEnvironmentNamingError; }
            private set
            {
                _newEnvironmentNamingError = value;
                OnPropertyChanged(nameof(NewEnvironmentNamingError));
                OnPropertyChanged(nameof(NewEnvironmentError));
                OnPropertyChanged(nameof(EnvironmentDataError));
            }
        }

        /// <summary>
        /// Gets any error associated with the environment/root folder combination.
        /// </summary>
        [TelemetryIgnore]
        public String NewEnvironmentError
        {
            get
            {
                if (!String.IsNullOrEmpty(NewEnvironmentNamingError))
                {
                    return NewEnvironmentNamingError;
                }

                if (!String.IsNullOrEmpty(NewEnvironmentLocationError))
                {
                    return NewEnvironmentLocationError;
                }

                // if everything is fine, return full path as an error string to draw it in red
                // this will prevent from proceeding and provide visual feedback for the full installation location
                var fullPath = String.Empty;
                try
                {
                    // Path.Combine throws on null arguments or illegal path characters; in that
                    // case the preview stays an empty string.
                    fullPath = Path.Combine(NewEnvironmentInstallRoot, NewEnvironmentName);
                }
                catch (Exception)
                {
                    // empty usage
                }

                return fullPath;
            }
        }

        #endregion

        /// <summary>
        /// Gets the most recently used install roots.
        /// </summary>
        [TelemetryIgnore]
        public NDISynchronizedObservableCollection<String> InstallRootMRUs
        {
            get
            {
                // The MRU list is read from the installer state only once. On that first read the
                // newest entry becomes the default root. The backing field is written directly, so
                // no validation runs, and only a change notice is raised.
                if (_installRootMRUs == null)
                {
                    _installRootMRUs = _InstallerState.InstallRootMRUs;

                    // Select the most recent environment visitor root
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
        public String NewEnvironmentInstallRoot
        {
            get { return _newEnvironmentInstallRoot; }
            set
            {
                // prevent reentrancy
                if (_newEnvironmentInstallRoot == null || _exiting)
                {
                    return;
                }

                // we want to do validation when the property value is first set.
                _newEnvironmentInstallRoot = value;

                // Validation reads the property values, so it has to run after the field is stored
                // and before the notices go out.
                UpdateNewEnvironmentNamingErrors();

                OnPropertyChanged(nameof(NewEnvironmentInstallRoot));
                // Name and root are checked together, so a change to either one raises notices for
                // both. This lets the binding re-query IDataErrorInfo for each field.
                OnPropertyChanged(nameof(NewEnvironmentName));
                OnPropertyChanged(nameof(EnvironmentDataError));
            }
        }

        /// <summary>
        /// Gets the new NDE environment name.
        /// </summary>
        [TelemetryIgnore]
        public String NewEnvironmentName
        {
            get { return _newEnvironmentName; }
            set
            {
                // prevent reentrancy
                if (_exiting)
                {
                    return;
                }

                // we want to do validation when the property value is first set.
                _newEnvironmentName = value;

                UpdateNewEnvironmentNamingErrors();

                OnPropertyChanged(nameof(NewEnvironmentName));
                OnPropertyChanged(nameof(NewEnvironmentInstallRoot));
                OnPropertyChanged(nameof(EnvironmentDataError));
            }
        }

        /// <summary>
        /// Gets any error associated with environment location.
        /// </summary>
        [TelemetryIgnore]
        public String NewEnvironmentLocationError
        {
            get { return _newEnvironmentLocationError; }
            private set
            {
                // prevent reentrancy
                if (_exiting)
                {
                    return;
                }

                _newEnvironmentLocationError = value;

                // Force re-evalulation of CanGoNext
                OnPropertyChanged(nameof(NewEnvironmentLocationError));
                OnPropertyChanged(nameof(NewEnvironmentError));
                OnPropertyChanged(nameof(EnvironmentDataError));
            }
        }

        public override String ViewTypeName
        {
            get { return "Cyletec.Mugen.Views.EnvironmentNameControl"; }
        }

        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);

            // subscribe to current culture changes
            _appState.UICultureChanged += OnUICultureChanged;
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            base.OnNodeExit(direction);

            // unsubscribe from current culture changes
            _appState.UICultureChanged -= OnUICultureChanged;
        }

        private void OnUICultureChanged(object sender, EventArgs e)
        {
            // re-evaluate the naming errors so they are shown in the new culture
            UpdateNewEnvironmentNamingErrors();
        }

        /// <summary>
        /// Whether there are any errors associated with the input environment name or input install folder.
        /// </summary>
        public override Boolean CanGoNext
        {
            get
            {
                // An empty name or root disables Next even without a validation error, because the
                // validators may not report empty input.
                return !String.IsNullOrEmpty(NewEnvironmentName)
                    && !String.IsNullOrEmpty(NewEnvironmentInstallRoot)
                    && !EnvironmentDataError;
            }
        }

        public override async Task<Boolean> OnEnteringNode(WizardDirection direction)
        {
            // The exit flag is reset on every entry, because a previous exit may have left it set.
            _exiting = false;

            if (direction == WizardDirection.FromPreviousStep)
            {
                // ensure there are some experiences or tools for this Mugen environment
                var releases = Session.Current.Manifest.Releases.Where(r => r.IsSDK);
                // Without any SDK release in the manifest, the user is warned and entry is
                // refused.
                if (!releases.Any())
                {
                    // for some reason the manifest didn't contain any valid experiences to install
                    await MessagePopup.Show(Localization.InstallerViewModel_MugenAttention, Localization.InstallerViewModel_NoExperiencesInManifest, PopupButtons.OK, PopupIcon.Warning);

                    return false;
                }

                // The root is chosen again on every forward entry: the newest MRU entry if there
                // is one, otherwise an Cyletec folder at the root of the system drive.
                _installRootMRUs = _InstallerState.InstallRootMRUs;
                // Select the most recent environment visitor root
                if (_installRootMRUs.Count > 0)
                {
                    _newEnvironmentInstallRoot = _installRootMRUs[0];
                }
                else
                {
                    // first time opening app
                    _newEnvironmentInstallRoot = Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), "Cyletec");
                }

                // check if mru and environment name result in an environment that exists aready
                if (!String.IsNullOrEmpty(_newEnvironmentInstallRoot) &&
                    !String.IsNullOrEmpty(_newEnvironmentName) &&
                    Directory.Exists(Path.Combine(_newEnvironmentInstallRoot, _newEnvironmentName)))
                {
                    _newEnvironmentName = String.Empty;
                }

                NewEnvironmentNamingError   = null;
                NewEnvironmentLocationError = null;

                // fresh start, don't select this until new environment has been completely setup
                _InstallerState.SelectedEnvironmentInstance = null;
            }

            return await base.OnEnteringNode(direction);
        }

        public override async Task<Boolean> OnExitingNode(WizardDirection direction)
        {
            // The flag is set before the final check, so binding updates that arrive during the
            // await cannot alter the values being committed.
            _exiting = true;

            if (direction == WizardDirection.FromPreviousStep)
            {
                if (ParentStateMachine != null && !ParentStateMachine.IsStartingOver)
                {
                    // validate after the selection has been made, one last time
                    UpdateNewEnvironmentNamingErrors();

                    if (!CanGoNext)
                    {
                        // The flag is cleared when leaving is refused, because otherwise the step
                        // would stay frozen with every setter ignored.
                        _exiting = false;

                        return false;
                    }

                    // so we can validate environeent
                    if (_InstallerState.NewEnvironmentDetails == null)
                    {
                        _InstallerState.NewEnvironmentDetails = new NewEnvironmentDetails();
                    }

                    _InstallerState.NewEnvironmentDetails.Name = NewEnvironmentName;
                    _InstallerState.NewEnvironmentDetails.Root = NewEnvironmentInstallRoot;

                    //hack to skip Bundle selection for Documents Environments
                    if (_InstallerState.NewEnvironmentDetails.ToolsetOption?.Name == "Documents")
                    {
                        // The order matters: the collections are initialised first, then the
                        // environment is created, registered with the engine and made active, and
                        // only then are the packages selected against it.
                        _InstallerState.InitializeAllCollections();
                        var environment = _InstallerState.CreateEnvironment();
                        _InstallerState.InstallerEngine.ActiveContext.AddEnvironment(environment);
                        _InstallerState.InstallerEngine.SetEnvironment(environment);
                        _InstallerState.CompatibleBundles = null;
                        await _InstallerState.SelectPackagesAsync();
                    }
                }
            }

            return await base.OnExitingNode(direction);
        }

        public override IMugenStateMachineNode GetNextStep()
        {
            // This assumes NewEnvironmentDetails is non-null, which OnExitingNode guarantees on
            // forward exit.
            if (_InstallerState.NewEnvironmentDetails.ToolsetOption?.Name == "Documents")
            {
                return WizardFlows.NewEnvironmentFlow.GetStep<AdvancedSelectionViewModel>();
            }

            return WizardFlows.NewEnvironmentFlow.GetStep<BundleSelectionViewModel>();
        }

        public override String Header
        {
            get { return Localization.Labels_ChooseLocation; }
        }

        public override String Instruction
        {
            get { return Localization.Instructions_EnvironmentName; }
        }

        #region IDataErrorInfo implementation

        [TelemetryIgnore]
        public String Error
        {
            // No object-level error is reported; errors are given per property through the indexer
            // below.
            get { return String.Empty; }
        }

        public String this[String columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(NewEnvironmentName):
                        return NewEnvironmentNamingError;
                    case nameof(NewEnvironmentInstallRoot):
                        return NewEnvironmentLocationError;
                    default:
                        // Properties that are not listed have no validation error.
                        return null;
                }
            }
        }

        #endregion
    }
}
