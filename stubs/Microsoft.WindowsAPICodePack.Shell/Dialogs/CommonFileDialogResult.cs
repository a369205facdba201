// Stand-in for the Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult).
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }
}
