/*
 * Lets the user choose a file, with a .megazarf filter, and a folder for a new environment through
 * a Windows common file dialog, and filters keystrokes by the environment-name rule. One shared
 * helper opens the dialog, owned by the containing window, in either file or folder mode. It
 * returns the chosen path, or an empty string when nothing is confirmed. Each browse handler
 * writes a result that is not missing into its own text box.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Cyletec.NDI.Common;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Interaction logic for FileInstallationControl.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
    public partial class FileInstallationControl : UserControl
    {
        /// <summary>
        /// Default constructors
        /// </summary>
        public FileInstallationControl()
        {
            this.InitializeComponent();
        }

        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Check if key is valid
            if (!Utils.IsValidEnvironmentNameChar(e.Key))
            {
                // Marking the key handled stops further processing, so rejected keys never reach
                // the input.
                e.Handled = true;
            }
        }

        private void ButtonClick_Browse_ZarfFile(object sender, RoutedEventArgs e)
        {
            // Passing false selects file mode, so the dialog shows the file filters instead of
            // picking a folder.
            string file_location = ButtonClick_Browse(sender, e, false);

            // An empty result from a cancelled or unsupported dialog leaves the box unchanged.
            if (Utils.IsStringMissing(file_location))
            {
                return;
            }
            else
            {
                textbox_zarfFileLocation.Text = file_location;
            }
        }

        private void ButtonClick_Browse_EnvironmentLocation(object sender, RoutedEventArgs e)
        {
            // Passing true switches the dialog to folder selection.
            string file_location = ButtonClick_Browse(sender, e, true);

            if (Utils.IsStringMissing(file_location))
            {
                return;
            }
            else
            {
                textbox_newEnvironmentLocation.Text = file_location;
            }
        }

        private string ButtonClick_Browse(object sender, RoutedEventArgs e, bool isFolderPicker)
        {
            string returnValue = "";
            if (CommonFileDialog.IsPlatformSupported)
            {
                var window = Window.GetWindow(this);

                //To properly parent the Common File Dialog, it's necessary to use the CommonOpenFileDialog type.
                var file_dialog = new CommonOpenFileDialog();

                //Set the initial dialog directory to one matching the appropriate text box path if it's valid
                string initial_directory = textbox_zarfFileLocation.Text;
                // The start folder always comes from the zarf file box, for both buttons. It is
                // used only when that text is an existing directory.
                if (!string.IsNullOrEmpty(initial_directory) && FileSystemUtils.DirectoryExists(initial_directory))
                {
                    file_dialog.InitialDirectory = initial_directory;
                }

                //Default to folder selection
                if (isFolderPicker)
                {
                    file_dialog.IsFolderPicker = true;
                }
                else
                {
                    //Add in our filters
                    file_dialog.Filters.Add(new CommonFileDialogFilter("MegaZarf files", ".megazarf"));
                    file_dialog.Filters.Add(new CommonFileDialogFilter("All Files", "*.*"));
                }                

                CommonFileDialogResult dialog_result = file_dialog.ShowDialog(window);

                if (dialog_result == CommonFileDialogResult.Ok)
                {
                    //Set the return value to the selected location
                    returnValue = file_dialog.FileName;
                }

                // Returns focus to the owning window once the modal dialog closes.
                window.Activate();
            }
            return returnValue;
        }



    }
}
