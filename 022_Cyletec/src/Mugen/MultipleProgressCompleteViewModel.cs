namespace Cyletec.Mugen
{
    /// <summary>
    /// View model for MultipleProgressCompleteView.xaml
    /// </summary>
    public class MultipleProgressCompleteViewModel : WizardControlViewModelBase
    {
        /// <summary>
        /// RelayCommand for FinishCommand.
        /// </summary>
        private RelayCommand _finishCommand;

        public MultipleProgressCompleteViewModel(IUIApplicationState state, IMugenStateMachineNode previousNode) :
            base(state, previousNode)
        {
        }

        /// <summary>
        /// Gets the namespaced and fully qualified name of the view that corresponds to
        /// this view model.
        /// </summary>
        public override string ViewTypeName => "Cyletec.Mugen.MultipleProgressCompleteView";

        /// <summary>
        /// The command to close the window and finish.
        /// </summary>
        public RelayCommand FinishCommand
        {
            get
            {
                // The command is built on first read and the same instance is returned afterwards,
                // so every binding shares one command.
                if (_finishCommand == null)
                { _finishCommand = new RelayCommand(this._navigateToBegining); }

                return _finishCommand;
            }
        }

        /// <summary>
        /// Navigate back to the beginning of the install.
        /// </summary>
        private void _navigateToBegining()
        {
            // This is the only way off this page, since CanGoNext and CanGoPrevious both return
            // false.
            ParentStateMachine.StartOver();
        }

        /// <summary>
        /// This method should actually never be called because the start over process happens during
        /// the execution of the FinishCommand.  But just in case it does, the user will not be able to
        /// go previous on this view.
        /// </summary>
        public override bool CanGoPrevious => false;
        /// <summary>
        /// The user cannot go forward here.
        /// </summary>
        public override bool CanGoNext => false;

        /// <summary>
        /// Just return this because the user cannot go forward from this point in a normal workflow.
        /// </summary>
        public override IMugenStateMachineNode GetNextStep()
        {
            // Returning this node keeps the wizard on this page, so even an unexpected Next
            // request leaves the user here.
            return this;
        }

        /// <summary>
        /// The node is entered, nothing special necessary at this time.
        /// </summary>
        public override void OnNodeEntered(WizardDirection direction)
        {
        }

        /// <summary>
        /// The node has been exited.
        /// </summary>
        public override void OnNodeExit(WizardDirection direction)
        {
            // Keep the base call so the base class's exit handling still runs when this node is
            // left.
            base.OnNodeExit(direction);
        }
    }
}
