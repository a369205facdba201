using Cyletec.NDI.UI.Dialogs;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Interface for Mugen ApplicationState on the user interface side
    /// </summary>
    public interface IUIApplicationState : IApplicationState
    {
        /// <summary>
        /// Gets Synchronization Context for the UI thread.
        /// </summary>
        SynchronizationContext Context { get; }

        /// <summary>
        /// Method to know if settings can be shown
        /// </summary>
        /// <param name="currentNode"> the current state machine</param>
        /// <returns> true if we can enable the settings dialog otherwise false</returns>
        bool CanEnableSettings(IMugenStateMachineNode currentNode);

        /// <summary>
        /// Handle displaying cancel dialog box.
        /// Allow other parties to interdict the cancel operation.
        /// Intercept the op if it fires and allow some request to cancel to continue.
        /// Otherwise allow main controls to process the cancel request.
        /// </summary>
        /// <returns>Return popup result and indicate whether cancelled by user.</returns>
        Task<PopupResult> ShowCancelDialog();

        /// <summary>
        /// Do operations to cancel the application
        /// </summary>
        /// <param name="currentWizardNode">Current Wizard Node</param>
        void ExecuteApplicationCancel(IMugenStateMachineNode currentWizardNode);

        /// <summary>
        /// Method to show settings dialog
        /// </summary>
        /// <returns>Ok or not</returns>
        Task<PopupResult> ShowSettingsDialog();

        /// <summary>
        /// Method to show web login dialog
        /// </summary>
        /// <returns>the dialog result</returns>
        Task<PopupResult> ShowWebLoginDialog();

        /// <summary>
        /// Event occurs when the culture is changed
        /// </summary>
        event EventHandler UICultureChanged;
    }
}
