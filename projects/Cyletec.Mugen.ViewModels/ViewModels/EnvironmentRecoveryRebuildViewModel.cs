using System.Linq;
using System.Threading.Tasks;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Recovery of a missing environment by installing its recorded packages again, under a name
    /// and location the user gives (by default the old ones). Going on hands the recorded packages
    /// to the install step.
    /// </summary>
    public class EnvironmentRecoveryRebuildViewModel : InstallerWizardControlViewModelBase
    {
        private readonly IEnvironmentService _environmentService;
        private readonly IEnvironmentInfo _environment;
        private string _environmentName;
        private string _location;
        private string _error;

        public EnvironmentRecoveryRebuildViewModel(IInstallerState installerState, IEnvironmentService environmentService)
            : base(installerState)
        {
            _environmentService = environmentService;
            _environment = installerState.SelectedEnvironmentInstance;
            _environmentName = _environment?.Name;
            _location = _environment?.Root;
        }

        public string EnvironmentName
        {
            get => _environmentName;
            set => SetProperty(ref _environmentName, value);
        }

        public string Location
        {
            get => _location;
            set => SetProperty(ref _location, value);
        }

        /// <summary>The packages that will be installed again.</summary>
        public System.Collections.Generic.IEnumerable<IRelease> RecordedReleases => _environment?.RecordedReleases ?? Enumerable.Empty<IRelease>();

        public string Error
        {
            get => _error;
            private set => SetProperty(ref _error, value);
        }

        public override string ViewTypeName => "Cyletec.Mugen.Views.EnvironmentRecoveryRebuildView";
        public override string Header => Localization.Labels_EnvironmentRecovery;
        public override bool CanGoNext => !string.IsNullOrEmpty(EnvironmentName) && !string.IsNullOrEmpty(Location);

        /// <summary>
        /// The new name and location are checked like a new environment's (unless they are the old
        /// ones), then the engine is set to reinstall the recorded packages there.
        /// </summary>
        public override async Task<bool> OnExitingNode(WizardDirection direction)
        {
            if (direction == WizardDirection.Next && !ParentStateMachine.IsStartingOver)
            {
                bool moved = EnvironmentName != _environment.Name || Location != _environment.Root;
                if (moved)
                {
                    var naming = await _environmentService.ValidateNewEnvironmentNamingAsync(Location, EnvironmentName);
                    Error = naming.ErrorType == InstallationNamingErrorType.None ? null : naming.LocalizedErrorMessage;
                    if (Error != null)
                    {
                        return false;
                    }

                    _environment.Name = EnvironmentName;
                    _environment.Root = Location;
                }

                var engine = InstallerState.InstallerEngine;
                engine.SetEnvironment(engine.ActiveContext.Environments[_environment.Id] ?? _environment).ThrowIfFailure();
                if (engine.TrySetRecovery(out var message) != InstallationRecoveryState.PendingInstall)
                {
                    await PopupManager.ShowError(string.IsNullOrEmpty(message) ? string.Format(Localization.Cmd2_Simple_Environment_Recovery_Not_Possible, _environment.Name) : message);
                    return false;
                }
            }

            return await base.OnExitingNode(direction);
        }

        public override IMugenStateMachineNode GetNextStep()
        {
            return ViewModelFactory.GetWizardNode<InstallReleasesControlViewModel>();
        }
    }
}
