/*
 * Code-behind for a WPF control where the user enters an install location in a combo box. On load
 * the combo box gets keyboard focus. A button opens a folder picker that starts at the typed path
 * when that directory exists and writes the chosen folder back into the combo box. Dropping files
 * onto the combo box puts the first dropped path into its text, and a preview key handler swallows
 * keys that fail an environment-name character check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Input;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using DragDropEffects = System.Windows.DragDropEffects;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Interaction logic for EnvironmentNameControl.xaml
    /// </summary>
    public partial class EnvironmentNameControl : UserControl
    {
        public EnvironmentNameControl()
        {
            InitializeComponent();
            // Focus is set in Loaded rather than in the constructor because the combo box cannot
            // take focus before the control is in the visual tree.
            Loaded += EnvironmentNameControl_Loaded;
        }

        private void EnvironmentNameControl_Loaded(Object sender, RoutedEventArgs e)
        {
            comboBoxNewEnvInstallLocation.Focus();
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            // Where the common folder dialog is unsupported, the click does nothing.
            if (CommonFileDialog.IsPlatformSupported)
            {
                Window window = Window.GetWindow(this);

                CommonOpenFileDialog directoryDialog = new CommonOpenFileDialog();
                string initialDirectory = comboBoxNewEnvInstallLocation.Text;
                // The dialog is seeded only when the text names an existing directory; otherwise
                // it opens at its own default location.
                if (!string.IsNullOrEmpty(initialDirectory) && FileSystemUtils.DirectoryExists(initialDirectory))
                {
                    directoryDialog.InitialDirectory = initialDirectory;
                }

                directoryDialog.IsFolderPicker = true;
                if (directoryDialog.ShowDialog(window) == CommonFileDialogResult.Ok)
                {
                    string directoryPath = directoryDialog.FileName;
                    comboBoxNewEnvInstallLocation.Text = directoryPath;
                }
                // Runs after the dialog closes, whether or not a folder was picked, to bring the
                // owning window back to the foreground.
                window.Activate();
            }
        }

        void comboBoxInstallLocation_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.All;
        }

        void comboBoxInstallLocation_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, true);
                if (files != null) // The array may be null, if the file was dragged from within an appz archive
                {
                    // Only the first dropped path is used; any other dropped items are ignored.
                    comboBoxNewEnvInstallLocation.Text = files[0];
                }
            }
        }

        void comboBoxInstallLocation_PreviewDragEnterOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.All; // Always allow a drag-and-drop into the combobox
            e.Handled = true; // Prevent the parent control from creating additional drag-and-drop's from its own (which might include the associated environment name, for instance)
        }

        private void PreviewKeyDownHandler(Object sender, KeyEventArgs e)
        {
            // Marking the preview event handled stops the rejected key from reaching the control,
            // so it never enters the text.
            if (!Utils.IsValidEnvironmentNameChar(e.Key))
            {
                e.Handled = true;
            }
        }
    }
}
