// Stand-in for the Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialog and
// CommonOpenFileDialog): an open-file or folder-picker dialog, shown through the Win32 open dialog
// of WPF (files) and the Windows Forms folder browser (folders).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public abstract class CommonFileDialog : IDisposable
    {
        private string[] _fileNames = new string[0];

        /// <summary>True on Windows Vista and later, where the dialogs exist.</summary>
        public static bool IsPlatformSupported =>
            Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;

        /// <summary>The folder the dialog opens in; null lets the dialog choose.</summary>
        public string InitialDirectory { get; set; }

        /// <summary>The file types offered; the first is selected when the dialog opens.</summary>
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();

        /// <summary>The first chosen file or folder, after ShowDialog returned Ok.</summary>
        public string FileName
        {
            get
            {
                if (_fileNames.Length == 0)
                    throw new InvalidOperationException("No file or folder has been chosen.");
                return _fileNames[0];
            }
        }

        /// <summary>All chosen files or folders, after ShowDialog returned Ok.</summary>
        public IEnumerable<string> FileNames => _fileNames;

        /// <summary>Shows the dialog as a modal child of the owner window (or of the active window when null).</summary>
        public CommonFileDialogResult ShowDialog(Window ownerWindow)
        {
            _fileNames = new string[0];
            string[] chosen = Show(ownerWindow);
            if (chosen == null || chosen.Length == 0)
                return CommonFileDialogResult.Cancel;
            _fileNames = chosen;
            return CommonFileDialogResult.Ok;
        }

        /// <summary>Shows the dialog; returns the chosen paths, or null when cancelled.</summary>
        internal abstract string[] Show(Window ownerWindow);

        /// <summary>The dialogs are made and freed inside ShowDialog, so nothing is held here.</summary>
        public void Dispose()
        {
        }
    }

    public class CommonOpenFileDialog : CommonFileDialog
    {
        /// <summary>Pick a folder instead of files.</summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>Allow more than one file to be chosen.</summary>
        public bool Multiselect { get; set; }

        internal override string[] Show(Window ownerWindow)
        {
            return IsFolderPicker ? ShowFolderPicker(ownerWindow) : ShowFilePicker(ownerWindow);
        }

        private string[] ShowFilePicker(Window ownerWindow)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = Multiselect,
                CheckFileExists = true,
                InitialDirectory = InitialDirectory ?? string.Empty
            };
            if (Filters.Count > 0)
                dialog.Filter = string.Join("|", Filters.Select(f => f.ToWin32Filter()));
            bool? result = ownerWindow == null ? dialog.ShowDialog() : dialog.ShowDialog(ownerWindow);
            return result == true ? dialog.FileNames : null;
        }

        private string[] ShowFolderPicker(Window ownerWindow)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = true;
                if (!string.IsNullOrEmpty(InitialDirectory))
                    dialog.SelectedPath = InitialDirectory;
                var result = ownerWindow == null
                    ? dialog.ShowDialog()
                    : dialog.ShowDialog(new OwnerHandle(new WindowInteropHelper(ownerWindow).Handle));
                return result == System.Windows.Forms.DialogResult.OK ? new[] { dialog.SelectedPath } : null;
            }
        }

        private sealed class OwnerHandle : System.Windows.Forms.IWin32Window
        {
            public OwnerHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
