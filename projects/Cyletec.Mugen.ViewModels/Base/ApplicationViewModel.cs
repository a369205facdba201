using System.Windows.Input;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// The main window's data context (one per program): the wizard state machine whose current
    /// node the window shows, the popups shown over it (PopupManager.Popups), and the window's own
    /// commands (about, settings; sign-in/out on Authentication).
    /// </summary>
    public class ApplicationViewModel : ViewModelBase
    {
        private ICommand _aboutCommand;
        private ICommand _settingsCommand;

        public ApplicationViewModel(IMugenStateMachine stateMachine, Authentication authentication)
        {
            StateMachine = stateMachine;
            Authentication = authentication;
        }

        public IMugenStateMachine StateMachine { get; }

        /// <summary>The sign-in state and its commands (SignInCommand, SignOutCommand).</summary>
        public Authentication Authentication { get; }

        public ICommand AboutCommand => _aboutCommand ?? (_aboutCommand = new RelayCommand(ShowAbout));

        /// <summary>Opens the settings popup of the current step (when the step allows it).</summary>
        public ICommand SettingsCommand => _settingsCommand ?? (_settingsCommand = new AsyncRelayCommand(
            () => ((StateMachineViewModelBase)StateMachine.CurrentNode).ShowSettingsDialog(),
            () => StateMachine.CurrentNode is StateMachineViewModelBase node && node.CanChangeSettings));

        /// <summary>Shows the About popup.</summary>
        public void ShowAbout()
        {
            PopupManager.Show(ViewModelFactory.GetPopup<AboutViewModel>());
        }
    }
}
