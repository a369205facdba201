using System.Threading.Tasks;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// The folder prompt of the desktop program's message dispatcher (DefaultMessageDispatcher.FolderPicker):
    /// the folder dialog over the main window, on the UI thread; null when the user cancels.
    /// </summary>
    public static class WpfFolderPicker
    {
        public static Task<string> PickFolderAsync()
        {
            return Application.Current.Dispatcher.InvokeAsync(() =>
            {
                using (var dialog = new CommonOpenFileDialog { IsFolderPicker = true })
                {
                    return dialog.ShowDialog(Application.Current.MainWindow) == CommonFileDialogResult.Ok ? dialog.FileName : null;
                }
            }).Task;
        }
    }
}
