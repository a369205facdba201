/*
 * Lets the user pick folders for an export location and for a new environment location through a
 * Windows common file dialog, and filters keystrokes by the environment-name rule. Both browse
 * handlers go through one shared helper. The helper opens the dialog, owned by the containing
 * window, and returns the chosen path or an empty string. Each handler then writes a result that
 * is not missing into its own text box.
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
    /// Interaction logic for FileExportControl.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
    public partial class FileExportControl : UserControl
    {
        /// <summary>
        /// Default constructors
        /// </summary>
        public FileExportControl()
        {
            this.InitializeComponent();
        }

        private void ButtonClick_Browse_ExportLocation(object sender, RoutedEventArgs e)
        {
            // Passing true puts the dialog in folder mode rather than file mode.
            string file_location = ButtonClick_Browse(sender, e, true);

            // The helper returns an empty string when the dialog is cancelled or the platform is
            // unsupported, so in those cases the box keeps its current text.
            if (Utils.IsStringMissing(file_location))
            {
                return;
            }
            else
            {
                textbox_exportFileLocation.Text = file_location;
            }
        }

        private void ButtonClick_Browse_EnvironmentLocation(object sender, RoutedEventArgs e)
        {
            string file_location = ButtonClick_Browse(sender, e, true);

            if (Utils.IsStringMissing(file_location))
            {
                return;
            }
            else
            {
                // Same flow as the export handler, but the result goes to the new environment
                // location box.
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
                string initial_directory = textbox_exportFileLocation.Text;
                // The start folder always comes from the export location box, whichever button was
                // pressed. It is set only when that text names an existing directory; otherwise
                // the dialog uses its own default.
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
                    file_dialog.Filters.Add(new CommonFileDialogFilter(Localization.FileDialog_MegaZarf, ".megazarf"));
                    // In file mode the dialog offers a .megazarf filter and an all-files filter,
                    // both with localized labels.
                    file_dialog.Filters.Add(new CommonFileDialogFilter(Localization.FileDialog_AllFiles, "*.*"));
                }

                CommonFileDialogResult dialog_result = file_dialog.ShowDialog(window);

                if (dialog_result == CommonFileDialogResult.Ok)
                {
                    //Set the return value to the selected location
                    returnValue = file_dialog.FileName;
                }

                // Returns focus to the owning window after the modal dialog closes, whether or not
                // a path was chosen.
                window.Activate();
            }
            return returnValue;
        }

        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Check if key is valid
            if (!Utils.IsValidEnvironmentNameChar(e.Key))
            {
                // Marking the key handled stops further processing, so keys that fail the
                // environment-name check never reach the input.
                e.Handled = true;
            }
        }

    }
}
