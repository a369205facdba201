using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Cyletec.NDI.Common;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Interaction logic for EnvironmentRenameControl.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
    public partial class EnvironmentRenameControl : UserControl
    {
        /// <summary>
        /// Default constructors
        /// </summary>
        public EnvironmentRenameControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The XAML does not attach this to Loaded, so the install location gets focus only if it
        /// is hooked up elsewhere.
        /// </summary>
        private void EnvironmentRenameControl_Loaded(object sender, RoutedEventArgs e)
        {
            comboBoxEnvInstallLocation.Focus();
        }

        private void BrowseButtonClick(object sender, RoutedEventArgs e)
        {
            // The browse button does nothing on platforms without the Common File Dialog.
            if (CommonFileDialog.IsPlatformSupported)
            {
                var window = Window.GetWindow(this);

                //To properly parent the Common File Dialog, it's necessary to use the CommonOpenFileDialog type.
                var file_dialog = new CommonOpenFileDialog();

                //Set the initial dialog directory to one matching the appropriate text box path if it's valid
                string initial_directory = comboBoxEnvInstallLocation.Text;
                // The dialog opens in the current install location only when that text names an
                // existing directory.
                if (!string.IsNullOrEmpty(initial_directory) && FileSystemUtils.DirectoryExists(initial_directory))
                {
                    file_dialog.InitialDirectory = initial_directory;
                }

                file_dialog.IsFolderPicker = true;

                CommonFileDialogResult dialog_result = file_dialog.ShowDialog(window);

                if (dialog_result == CommonFileDialogResult.Ok)
                {
                    //Set the combobox text to the selected location
                    string foundLocation = file_dialog.FileName;                    
                    // Cancelling leaves the install location text unchanged.
                    comboBoxEnvInstallLocation.Text = foundLocation;
                }

                // Focus goes back to the host window after the dialog closes.
                window.Activate();
            }
        }

        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Check if key is valid
            if (!Utils.IsValidEnvironmentNameChar(e.Key))
            {
                // The rename box and the install location combo box share this filter, so both
                // reject the same keys.
                e.Handled = true;
            }
        }
    }
}
