/*
 * Backs the wizard's cancelled screen: constructing it sets the shared application return code to
 * -1, and its view is named by a fixed type string.
 */
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    public class CancelledControlViewModel : WizardControlViewModelBase
    {
        public                  CancelledControlViewModel(IApplicationContext state)
        {
            state.ApplicationReturnCode = -1;
        }

        public override string  ViewTypeName
        {
            get
            {
                return "Cyletec.Mugen.CancelledControl";
            }
        }

        /// <summary>
        /// Returns itself, so asking this node for a next step leaves the wizard on the same node.
        /// </summary>
        public override IMugenStateMachineNode GetNextStep()
        {
            return this;
        }
    }
}
