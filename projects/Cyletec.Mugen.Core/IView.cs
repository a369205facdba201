/*
 * A window that can close itself, activate, and show dialogs by control name or by a WPF
 * UserControl, optionally at full size.
 */
using System.Windows.Controls;

namespace Cyletec.Mugen
{
    public interface IView
    {
        void ViewClose();

        void ActivateWindow();

        void ShowDialog(string controlName, bool fullSize = false);

        void ShowDialog(string controlName, IViewModelDialog vm, bool fullSize = false);

        void ShowDialog(UserControl control, IViewModelDialog vm, bool fullSize);
    }
}
