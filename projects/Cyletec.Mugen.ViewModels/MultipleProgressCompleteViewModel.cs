/*
 * Completion screen with Back and Next both disabled. Its finish command restarts the parent state
 * machine at the root, which clears the back history. It returns itself as its next step.
 */
namespace Cyletec.Mugen
{
    public class MultipleProgressCompleteViewModel : WizardControlViewModelBase
    {
        private RelayCommand _finishCommand;

        #region model properties

        public override string ViewTypeName => "Cyletec.Mugen.MultipleProgressCompleteView";

        public override bool CanGoPrevious => false;

        public override bool CanGoNext => false;

        public override IMugenStateMachineNode GetNextStep()
        {
            // Returns itself rather than null, so a forward step from here targets this same node.
            return this;
        }

        public override void OnNodeEntered(WizardDirection direction)
        {
        }

        public override void OnNodeExit(WizardDirection direction)
        {
            base.OnNodeExit(direction);
        }

        #endregion model properties

        #region commands Properties

        public RelayCommand FinishCommand => _finishCommand ?? (_finishCommand = new RelayCommand(_navigateToBegining));

        #endregion commands Properties

        #region command methods

        private void _navigateToBegining()
        {
            // StartOver clears the flow and the stacked nodes before stepping to the root.
            ParentStateMachine.StartOver();
        }

        #endregion command methods
    }
}
