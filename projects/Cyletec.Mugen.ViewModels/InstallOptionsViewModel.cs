/*
 * Offers three ways to start installing a new environment and moves the parent wizard to the
 * matching node. The view invokes NavigationCommand with a selection string. Navigate compares
 * that string with the three constants, asks the state machine to advance, and returns whatever
 * node is current afterwards. An unrecognised string leaves the wizard where it is. Choosing the
 * index route first clears the installer state's selected environment.
 */
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Cyletec.Mugen
{
    public class InstallOptionsViewModel : WizardControlViewModelBase
    {
        public const string InternetPath = "Internet";
        public const string FilePath = "File";
        /// <summary>
        /// The value differs from the constant's name, so the view must pass exactly this string.
        /// </summary>
        public const string IndexPath = "IndexPath";
        
        private readonly IInstallerState _installerState;
        private IAsyncCommand<string> _navigationCommand;

        public InstallOptionsViewModel(IInstallerState installerState)
        {
            _installerState = installerState;
        }

        public override string ViewTypeName => "Cyletec.Mugen.Views.InstallOptionsControl";

        public async Task<IMugenStateMachineNode> Navigate(string selection)
        {
            switch (selection)
            {
                case InternetPath:
                    await ParentStateMachine.TryGoNextAsync<LocalOrMegaZarfEnvironmentViewModel>();
                    break;
                case FilePath:
                    await ParentStateMachine.TryGoNextAsync<FileInstallationViewModel>();
                    break;
                case IndexPath:
                    _installerState.SelectedEnvironmentInstance = null;
                    await ParentStateMachine.TryGoNextAsync<EnvironmentIndexImportViewModel>();
                    break;
            }
            return ParentStateMachine.CurrentNode;
        }

        /// <summary>
        /// Built on first read and reused, so every binding shares one command instance.
        /// </summary>
        public IAsyncCommand<string> NavigationCommand =>
            _navigationCommand ?? (_navigationCommand = new AsyncRelayCommand<string>(Navigate));

        public override string Header => Localization.Labels_InstallNewEnvironment;

        public override string Instruction => Localization.Instructions_DevelopmentEnvironments;

        public bool IsRootNode => ParentStateMachine.RootNode == this;
    }
}
