using System.Windows.Input;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// The main window's data context (one per program): the wizard state machine whose current
    /// node the window shows, the popups shown over it, and the window's own commands (about,
    /// settings, sign-in/out).
    /// </summary>
    public class ApplicationViewModel : ViewModelBase
    {
        private ICommand _aboutCommand;
        private ICommand _settingsCommand;
        private ICommand _signInCommand;
        private ICommand _signOutCommand;

        public ApplicationViewModel(IMugenStateMachine stateMachine, Authentication authentication)
        {
            StateMachine = stateMachine;
            Authentication = authentication;
        }

        public IMugenStateMachine StateMachine { get; }

        public Authentication Authentication { get; }

        public ICommand AboutCommand => _aboutCommand ?? (_aboutCommand = new RelayCommand(ShowAbout));

        /// <summary>Opens the settings popup of the current step (when the step allows it).</summary>
        public ICommand SettingsCommand => _settingsCommand ?? (_settingsCommand = new AsyncRelayCommand(
            () => ((StateMachineViewModelBase)StateMachine.CurrentNode).ShowSettingsDialog(),
            () => StateMachine.CurrentNode is StateMachineViewModelBase node && node.CanChangeSettings));

        public ICommand SignInCommand => _signInCommand ?? (_signInCommand = new RelayCommand(Authentication.SignIn, Authentication.CanSignIn));

        public ICommand SignOutCommand => _signOutCommand ?? (_signOutCommand = new AsyncRelayCommand(() => Authentication.SignOut(), Authentication.CanSignOut));

        /// <summary>Shows the About popup.</summary>
        public void ShowAbout()
        {
            PopupManager.Show(ViewModelFactory.GetPopup<AboutViewModel>());
        }
    }
}
