using Cyletec.NDI.UI.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    /// <summary>
    /// View model for wizard dialog
    /// </summary>
    public interface IWizardDialogNode : IViewModelDialog, IViewModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether gets and sets the display setting for now - fullscreen; display something to come
        /// </summary>
        bool FullScreen { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the dialog was display for a cancel request and the user left by using the "final cancel" button on the dialog
        /// </summary>
        bool CancelledByUser { get; set; }

        /// <summary>
        /// Gets reference to this class to be used by Wpf Binding engine to traverse object graph to gain access to properties
        /// </summary>
        IUIApplicationState AppState { get; }

        /// <summary>
        /// Gets the application title
        /// </summary>
        string AppTitle { get; }

        /// <summary>
        /// Gets the application version
        /// </summary>
        string AppVersion { get; }

        /// <summary>
        /// Gets or sets a value indicating whether gets a value indicating whether or not button one is the default
        /// NOTE: Change this to indicate which button should be pressed when user presses enter
        /// </summary>
        bool Button0Default { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether gets a value indicating whether or not button two is the default
        /// </summary>
        bool Button1Default { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether gets a value indicating whether or not the third button is the default
        /// </summary>
        bool Button2Default { get; set; }

        /// <summary>
        /// Gets or sets string to be shown on left button (Button0) We provide new/naked view when we start over.  View indicates not logged in since we show a login control.
        /// </summary>
        string Button0Text { get; set; }

        /// <summary>
        /// Gets or sets string to be shown on right button (Button1) We provide new/naked view when we start over.  View indicates not logged in since we show a login control.
        /// </summary>
        string Button1Text { get; set; }

        /// <summary>
        /// Gets or sets the text to display on the third optional button
        /// </summary>
        string Button2Text { get; set; }

        /// <summary>
        /// Gets or sets the visibility state of the left button -- we hide the right most button 
        /// we provide new/naked view so we visible only the left button as sign-in
        /// </summary>
        Visibility Button0Visibility { get; set; }

        /// <summary>
        /// Gets or sets the visibility state of the button labeled with Button1Text. We hide when user is canceling the wizard.
        /// </summary>
        Visibility Button1Visibility { get; set; }

        /// <summary>
        /// Gets or sets the visibility state of the button labeled with Button2Text
        /// </summary>
        Visibility Button2Visibility { get; set; }

        /// <summary>
        /// Gets or sets command for the first button
        /// </summary>
        ICommand Button0Command { get; set; }

        /// <summary>
        /// Gets or sets command for the second button
        /// </summary>
        ICommand Button1Command { get; set; }

        /// <summary>
        /// Gets or sets command for the third button
        /// </summary>
        ICommand Button2Command { get; set; }

        /// <summary>
        /// Initialize this interface
        /// </summary>
        /// <returns>Result</returns>
        bool Initialize();

        /// <summary>
        /// Clean resource and unhook the event handlers
        /// </summary>
        void Cleanup();

        /// <summary>
        /// Reset the wizard button text
        /// </summary>
        void ResetWizardButtonText();

        /// <summary>
        /// Gets Command to show settings dialog
        /// </summary>
        RelayCommand SettingsCommand { get; }

        /// <summary>
        /// Gets Command to show web login dialog
        /// </summary>
        RelayCommand WebLoginCommand { get; }
    }
}
