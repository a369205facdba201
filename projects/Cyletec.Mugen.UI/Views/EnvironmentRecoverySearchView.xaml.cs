using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Cyletec.NDI.Common;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Interaction logic for EnvironmentRecoverySearchView.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
    public partial class EnvironmentRecoverySearchView : UserControl
    {
        /// <summary>
        /// Default constructors
        /// </summary>
        public EnvironmentRecoverySearchView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Same rule as the rebuild view: this runs only if something attaches it to Loaded,
        /// because the XAML does not.
        /// </summary>
        private void EnvironmentRecoverySearchView_Loaded(object sender, RoutedEventArgs e)
        {
            comboBoxSearchLocation.Focus();
        }

        private void BrowseButtonClick(object sender, RoutedEventArgs e)
        {
            // Without Common File Dialog support the browse click is a no-op.
            if (CommonFileDialog.IsPlatformSupported)
            {
                var window = Window.GetWindow(this);

                //To properly parent the Common File Dialog, it's necessary to use the CommonOpenFileDialog type.
                var file_dialog = new CommonOpenFileDialog();

                //Set the initial dialog directory to one matching the appropriate text box path if it's valid
                string initial_directory = comboBoxSearchLocation.Text;
                if (!string.IsNullOrEmpty(initial_directory) && FileSystemUtils.DirectoryExists(initial_directory))
                {
                    file_dialog.InitialDirectory = initial_directory;
                }

                file_dialog.IsFolderPicker = true;

                // The dialog is owned by the host window, so the view blocks until it closes.
                CommonFileDialogResult dialog_result = file_dialog.ShowDialog(window);

                if (dialog_result == CommonFileDialogResult.Ok)
                {
                    //Set the combobox text to the selected location
                    string foundLocation = file_dialog.FileName;                    
                    // Only an OK result replaces the search location; cancelling keeps whatever
                    // was typed.
                    comboBoxSearchLocation.Text = foundLocation;
                }

                // Reactivating the owner returns focus after the modal dialog closes.
                window.Activate();
            }
        }

        /// <summary>
        /// Shared by the list item buttons and the view button; the path shown comes from each
        /// sender's ToolTip, which is bound to the item or the selected found path.
        /// </summary>
        private void ViewButtonClick(object sender, RoutedEventArgs e)
        {
			if (CommonFileDialog.IsPlatformSupported)
            {
                var button = sender as Button;
                // With no selection the ToolTip is null, so the null-conditional also covers the
                // ToolTip.
                string foundPath = button?.ToolTip?.ToString();
                // Paths that no longer exist on disk are ignored, so the dialog only opens on a
                // real folder.
                if (!string.IsNullOrEmpty(foundPath) && FileSystemUtils.DirectoryExists(foundPath))
                {
                    var window = Window.GetWindow(this);

                    //To properly parent the Common File Dialog, it's necessary to use the CommonOpenFileDialog type.
                    var directory_dialog = new CommonOpenFileDialog
                    {
                        InitialDirectory = foundPath,

                        IsFolderPicker = true
                    };

                    // The dialog is only used to view the folder, so the result is ignored
                    directory_dialog.ShowDialog(window);

                    window.Activate();
                }                
            }
        }

        private void KeyDownHandler(object sender, KeyEventArgs e)
        {
            // Check if key is valid
            if (!Utils.IsValidEnvironmentNameChar( e.Key ) )
            {
                // Handling the key in PreviewKeyDown keeps the combo boxes, the list and the name
                // box from acting on keys rejected as environment name characters.
                e.Handled = true;
            }
        }
    }
}
