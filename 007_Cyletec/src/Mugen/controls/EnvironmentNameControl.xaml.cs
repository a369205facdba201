/*
 * Lets the user choose the install location for a new environment, either through a folder picker
 * or by dropping files onto the location combo box, and filters keystrokes against the
 * environment-name character rule. Every path the user picks is written straight into the combo
 * box's Text, which is the value this control holds. Keyboard focus moves to that combo box once
 * the control has loaded.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Dialogs;
using Cyletec.NDI.Common;

namespace Cyletec.Mugen.controls
{
    /// <summary>
    /// Interaction logic for EnvironmentNameControl.xaml
    /// </summary>
    public partial class EnvironmentNameControl : UserControl
    {
        public EnvironmentNameControl()
        {
            InitializeComponent();
            // Focus is set on Loaded rather than in the constructor, once the combo box is part of
            // a loaded tree.
            this.Loaded += EnvironmentNameControl_Loaded;
        }

        void EnvironmentNameControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            comboBoxNewEnvInstallLocation.Focus();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Where the folder picker isn't supported, the click does nothing.
            if (CommonFileDialog.IsPlatformSupported)
            {
                Window window = Window.GetWindow(this);
                CommonOpenFileDialog openFileDialog = new CommonOpenFileDialog();
                string currentEnvPath = this.comboBoxNewEnvInstallLocation.Text;
                // Only an existing directory becomes the start folder; otherwise the dialog opens
                // at its default location.
                if (!String.IsNullOrEmpty(currentEnvPath) && Directory.Exists(currentEnvPath))
                {
                    openFileDialog.InitialDirectory = currentEnvPath;
                }
                openFileDialog.IsFolderPicker = true;

                // Shown modally over the owning window; cancelling leaves the current text
                // unchanged.
                CommonFileDialogResult result = openFileDialog.ShowDialog(window);

                if (result == CommonFileDialogResult.Ok)
                {
                    string envPath = openFileDialog.FileName;
                    this.comboBoxNewEnvInstallLocation.Text = envPath;
                }

                // The owning window is activated again after the dialog closes, whatever the
                // result.
                window.Activate();
            }
        }

        private void comboBoxInstallLocation_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.All;
            }
        }

        private void comboBoxInstallLocation_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fileNames = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (fileNames != null)
                {
                    // When several items are dropped, only the first path is used, and a file path
                    // is taken as it is, not reduced to its folder.
                    this.comboBoxNewEnvInstallLocation.Text = fileNames[0];
                }
            }
        }

        private void comboBoxInstallLocation_PreviewDragEnterOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.All;
            // Marking the preview event handled keeps later drag handling from replacing the
            // effect set here, so any data is offered a drop.
            e.Handled = true;
        }

        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (!Utils.IsValidEnvironmentNameChar(e.Key))
            {
                // A rejected key is swallowed here, so it never reaches the combo box's text
                // input.
                e.Handled = true;
            }
        }
    }
}
