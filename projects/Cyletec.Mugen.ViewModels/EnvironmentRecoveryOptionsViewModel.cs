/*
 * Wizard page for the environment selected in the installer state, which is read once at
 * construction; when that environment is missing, the page offers a search path and a rebuild
 * path. Each of the two commands moves the parent state machine to the search page or the rebuild
 * page. GetNextStep goes to environment selection if the recorder holds any environments, and
 * otherwise back to the last visited node. NeedsRecovery and RecorderValid tell the view which
 * options apply.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    public class EnvironmentRecoveryOptionsViewModel : InstallerWizardControlViewModelBase
    {
        private readonly IInstallerState _installerState;
        private readonly IEnvironmentInfo _envInfo;
        private readonly IRecorder _recorder;

        public EnvironmentRecoveryOptionsViewModel(IInstallerState installerState, IRecorder recorder)
            : base(installerState)
        {
            _installerState = installerState;
            // Captured once, so a later change to SelectedEnvironmentInstance is not seen by this
            // instance.
            _envInfo = _installerState.SelectedEnvironmentInstance;
            _recorder = recorder;
        }

        public override async Task<bool> OnEnteringNode(WizardDirection direction)
        {
            return await base.OnEnteringNode(direction);
        }

        public override async Task<bool> OnExitingNode(WizardDirection direction)
        {
            return await base.OnExitingNode(direction);
        }
        public override void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);
        }

        public override IMugenStateMachineNode GetNextStep()
        {
            if (_recorder.Environments.Any())
            {
                return ViewModelFactory.GetWizardNode<SelectEnvironmentControlViewModel>();
            }
            else
            {
                // Last() throws when VisitedNodes is empty, so this branch expects at least one
                // visited node.
                return ParentStateMachine.VisitedNodes.Last();
            }
        }

        public string RecoverySuccessDescription => string.Format(Localization.InstallerViewModel_EnvironmentRecoverySuccessDescription, _envInfo.Name);

        private ICommand _searchCommand;

        public ICommand SearchCommand
        {
            // The command is created on first read and reused afterwards.
            get { return this._searchCommand ?? (this._searchCommand = new RelayCommand(SearchForEnvironment)); }
        }

        private async void SearchForEnvironment()
        {
            await ParentStateMachine.TryGoNextAsync<EnvironmentRecoverySearchViewModel>();
        }

        private ICommand _rebuildCommand;
        public ICommand RebuildCommand
        {
            get { return this._rebuildCommand ?? (this._rebuildCommand = new RelayCommand(RebuildEnvironment)); }
        }
        private async void RebuildEnvironment()
        {
            await ParentStateMachine.TryGoNextAsync<EnvironmentRecoveryRebuildViewModel>();
        }
        public bool NeedsRecovery => _envInfo.IsMissing;
        /// <summary>
        /// Rebuilding from the recorder needs a missing environment that was recorded and lists at
        /// least one installed package.
        /// </summary>
        public bool RecorderValid => NeedsRecovery && _envInfo.IsRecorded && _envInfo.InstalledPackageIds.Any();
        public override string ViewTypeName => "Cyletec.Mugen.Views.EnvironmentRecoveryOptionsView";
        public override string Header => Localization.Labels_EnvironmentRecovery;
        /// <summary>
        /// When the environment is not missing, the page shows no instruction.
        /// </summary>
        public override string Instruction => NeedsRecovery ? Localization.Instructions_EnvironmentRecoveryOptions : string.Empty;
    }
}
