using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Cyletec.NDI.Common;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Interaction logic for EnvironmentRecoveryRebuildView.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
    public partial class EnvironmentRecoveryRebuildView : UserControl
    {
        /// <summary>
        /// Default constructors
        /// </summary>
        public EnvironmentRecoveryRebuildView()
        {
            this.InitializeComponent();
        }
            
        /// <summary>
        /// This handler is not attached to the Loaded event in the XAML shown, so it runs only if
        /// wired up elsewhere.
        /// </summary>
        private void EnvironmentRecoverySearchView_Loaded(object sender, RoutedEventArgs e)
        {
            comboBoxLocation.Focus();
        }

        private void BrowseButtonClick(object sender, RoutedEventArgs e)
        {
            // When the Common File Dialog is not supported, the click does nothing and the combo
            // box keeps its text.
            if (CommonFileDialog.IsPlatformSupported)
            {
                var window = Window.GetWindow(this);

                //To properly parent the Common File Dialog, it's necessary to use the CommonOpenFileDialog type.
                var file_dialog = new CommonOpenFileDialog();

                //Set the initial dialog directory to one matching the appropriate text box path if it's valid
                string initial_directory = comboBoxLocation.Text;
                // An empty or nonexistent path leaves the dialog at its default folder instead of
                // failing.
                if (!string.IsNullOrEmpty(initial_directory) && FileSystemUtils.DirectoryExists(initial_directory))
                {
                    file_dialog.InitialDirectory = initial_directory;
                }

                file_dialog.IsFolderPicker = true;

                // Passing the owning window makes the dialog modal to it; Window.GetWindow returns
                // null when the view is not hosted in a window.
                CommonFileDialogResult dialog_result = file_dialog.ShowDialog(window);

                if (dialog_result == CommonFileDialogResult.Ok)
                {
                    //Set the combobox text to the selected location
                    comboBoxLocation.Text = file_dialog.FileName;
                }

                // Focus is handed back to the host window once the dialog closes, whether or not a
                // folder was chosen.
                window.Activate();
            }
        }

        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            // Check if key is valid
            if (!Utils.IsValidEnvironmentNameChar(e.Key))
            {
                // Marking the key handled in the preview stage stops it before the text box or
                // combo box inserts it, so blocked characters never reach the text.
                e.Handled = true;
            }
        }
    }
}
