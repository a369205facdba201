using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// A single step in the wizard.
    /// </summary>
    public interface IMugenStateMachineNode
    {
        /// <summary>
        /// Per-node switches that decide which navigation and dialog actions are allowed on this
        /// step.
        /// </summary>
        bool CanGoPrevious { get; }
        bool CanGoNext { get; }
        bool CanChangeSignin { get; }
        bool CanChangeSettings { get; }

        string ViewTypeName { get; }

        /// <summary>The IMugenStateMachine instance that sits above this node.</summary>
        IMugenStateMachine ParentStateMachine { get; set; }

        /// <summary>
        /// Gets the next step.
        /// </summary>
        /// <returns>IMugenStateMachineNode.</returns>
        IMugenStateMachineNode GetNextStep();

        /// <summary>
        /// Called when the control is entering.
        /// </summary>
        Task<bool> OnEnteringNode(WizardDirection direction);

        /// <summary>
        /// Notification that the node has been entered; this runs after the OnEnteringNode check.
        /// </summary>
        void OnNodeEntered(WizardDirection direction);

        /// <summary>
        /// Called when the control is exiting.
        /// </summary>
        Task<bool> OnExitingNode(WizardDirection direction);

        /// <summary>
        /// Notification that the node has been left; this runs after the OnExitingNode check.
        /// </summary>
        void OnNodeExit(WizardDirection direction);

        /// <summary>
        /// Each returns the node to move to.
        /// </summary>
        Task<IMugenStateMachineNode> GoNext();
        Task<IMugenStateMachineNode> GoBack();

        Task<PopupResult> ShowSettingsDialog();

        /// <summary>
        /// True when this is the last step of the wizard.
        /// </summary>
        bool IsFinalStep { get; }

        /// <summary>Returns true if signin from this node requires navigating back to root node.</summary>
        bool RequireStartOverOnSignIn { get; }

        /// <summary>
        /// Used to show popups from this node.
        /// </summary>
        IPopupManager PopupManager { get; }
    }
}
