using System.Threading.Tasks;
using System.Windows.Input;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Base of the wizard pages: a state-machine node with a header and an instruction line, and
    /// the Back/Next/Cancel commands the page's buttons bind to.
    /// </summary>
    public abstract class WizardControlViewModelBase : StateMachineViewModelBase
    {
        private ICommand _goNextCommand;
        private ICommand _goPreviousCommand;
        private ICommand _cancelCommand;

        /// <summary>The page title.</summary>
        public virtual string Header => string.Empty;

        /// <summary>The line that tells the user what to do on this page.</summary>
        public virtual string Instruction => string.Empty;

        /// <summary>Whether the page may be cancelled.</summary>
        public virtual bool CanCancel => true;

        /// <summary>Moves the wizard on (enabled while the page allows it).</summary>
        public virtual ICommand GoNextCommand => _goNextCommand ?? (_goNextCommand = new AsyncRelayCommand(() => ParentStateMachine.TryGoNextAsync(), () => CanGoNext));

        /// <summary>Moves the wizard back (enabled while the page allows it).</summary>
        public virtual ICommand GoPreviousCommand => _goPreviousCommand ?? (_goPreviousCommand = new AsyncRelayCommand(() => ParentStateMachine.TryGoPreviousAsync(), () => CanGoPrevious));

        /// <summary>Same as <see cref="GoPreviousCommand"/>.</summary>
        public ICommand BackCommand => GoPreviousCommand;

        /// <summary>Asks whether to cancel; on yes the wizard starts over.</summary>
        public virtual ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new AsyncRelayCommand(async () =>
        {
            if (await ShowCancelDialog() == PopupResult.Yes)
            {
                await ParentStateMachine.StartOver();
            }
        }, () => CanCancel));

        /// <summary>Raises a change for every property, so the view reads the page again.</summary>
        public virtual void Refresh()
        {
            OnPropertyChanged(string.Empty);
        }

        /// <summary>Makes the page's buttons ask again whether they are enabled (e.g. CanGoNext changed).</summary>
        public void RefreshCommands()
        {
            RelayCommand.RefreshCanExecuteChanged();
        }

        /// <summary>Asks the user whether to cancel the running operation (Yes/No).</summary>
        public Task<PopupResult> ShowCancelDialog()
        {
            return PopupManager.ShowMessage(Localization.InstallerViewModel_MugenAttention,
                Localization.InstallerViewModel_ShouldCancel, PopupButtons.YesNo, PopupIcon.Question);
        }
    }
}
