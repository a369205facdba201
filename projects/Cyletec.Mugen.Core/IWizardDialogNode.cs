using System;
using System.Windows;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    /// <summary>Represents a view node of a <see cref="IMugenStateMachine" /></summary>
    public interface IWizardDialogNode : IViewModelDialog
    {
        /// <summary>Gets or sets a value indicating whether this dialog node is full screen.</summary>
        bool FullScreen { get; set; }

        /// <summary>Gets or sets a value indicating whether this node was cancelled by a user command.</summary>
        bool CancelledByUser { get; set; }

        /// <summary>Gets the application context that is responsible for this node.</summary>
        IApplicationContext AppContext { get; }

        /// <summary>Gets the application title.</summary>
        string AppTitle { get; }

        /// <summary>Gets or sets a value indicating whether the button0 is the default button.</summary>
        bool Button0Default { get; set; }

        /// <summary>Gets or sets a value indicating whether the button1 is the default button.</summary>
        bool Button1Default { get; set; }

        /// <summary>Gets or sets a value indicating whether the button2 is the default button.</summary>
        bool Button2Default { get; set; }

        /// <summary>Gets or sets the text for button 0.</summary>
        string Button0Text { get; set; }

        /// <summary>Gets or sets the text for button 1.</summary>
        string Button1Text { get; set; }

        /// <summary>Gets or sets the text for button 2.</summary>
        string Button2Text { get; set; }

        /// <summary>Gets or sets the visibility of button 0.</summary>
        Visibility Button0Visibility { get; set; }

        /// <summary>Gets or sets the visibility of button 1.</summary>
        Visibility Button1Visibility { get; set; }

        /// <summary>Gets or sets the visibility of button 2.</summary>
        Visibility Button2Visibility { get; set; }

        /// <summary>Gets or sets the command to execute when the button 0 is pressed.</summary>
        ICommand Button0Command { get; set; }

        /// <summary>Gets or sets the command to execute when the button 1 is pressed.</summary>
        ICommand Button1Command { get; set; }

        /// <summary>Gets or sets the command to execute when the button 2 is pressed.</summary>
        ICommand Button2Command { get; set; }

        /// <summary>
        /// Initializes the Wizard Dialog node.
        /// </summary>
        /// <returns>True if the view was successfully initialized, false otherwise.</returns>
        bool Initialize();

        /// <summary>
        /// Handles the cleanup logic for when the Wizard Dialog is closed.
        /// </summary>
        void Cleanup();

        /// <summary>
        /// Sets the button text back to the default labels.
        /// </summary>
        void ResetWizardButtonText();
    }
}
