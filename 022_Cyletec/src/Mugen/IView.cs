using Cyletec.NDI.UI.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace Cyletec.Mugen
{
    /// <summary>
    /// This defines the methodsfor a usercontrol which displays UI elements
    /// for the purpose of supporting IWizard instances in the DataContext
    /// properties
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Closes the main window on the UI.
        /// </summary>
        void ViewClose();

        /// <summary>
        /// Activates the window to bring it to the front.
        /// </summary>
        void ActivateWindow();

        /// <summary>
        /// Show a controls dialog
        /// </summary>
        /// <param name="controlName">The name of the control to display</param>
        /// <param name="fullSize">Tell if dialog should be shown in fullscreen</param>
        void ShowDialog(string controlName, bool fullSize = false);

        /// <summary>
        /// Show a controls dialog
        /// </summary>
        /// <param name="controlName">The name of the control to display</param>
        /// <param name="vm">The ViewModel object used for the binded dialog</param>
        /// <param name="fullSize">Set the dialog to be shown in fullscreen</param>
        void ShowDialog(string controlName, IViewModelDialog vm, bool fullSize = false);

        /// <summary>
        /// Show a controls dialog
        /// </summary>
        /// <param name="control">The user control object to be hosted by the dialog</param>
        /// <param name="vm">The view model instance used for the binded dialog</param>
        /// <param name="fullSize">Set the dialog to be shown in fullscreen</param>
        void ShowDialog(UserControl control, IViewModelDialog vm, bool fullSize);
    }
}
