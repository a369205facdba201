/*
 * A wizard node for cancellation: building it sets the application return code to -1, and its next
 * step is always itself, so the flow stops here.
 */
using Cyletec.NDI.Common;

namespace Cyletec.Mugen
{
    public class CancelledControlViewModel : WizardControlViewModelBase
    {
        public CancelledControlViewModel(UIApplicationState state, IMugenStateMachineNode PreviousNode)
            :
            base(state, PreviousNode)
        {
            state.ApplicationReturnCode = -1;
        }

        public override string ViewTypeName
        {
            get { return "Cyletec.Mugen.CancelledControl"; }
        }

        public override IMugenStateMachineNode GetNextStep()
        {
            return this;
        }
    }
}
