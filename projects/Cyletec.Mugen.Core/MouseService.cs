/*
 * Sets or clears the WPF application-wide override cursor to show a wait state. None is a no-op
 * implementation for callers that need an IMouseService without changing the cursor.
 */
using System.Windows.Input;

namespace Cyletec.Mugen
{
    public class MouseService : IMouseService
    {
        public static readonly IMouseService None = new EmptyMouseService();

        class EmptyMouseService : IMouseService
        {
            public void ClearCursor()
            {
            }

            public void SetWaitCursor()
            {
            }
        }

        public void ClearCursor()
        {
            Mouse.OverrideCursor = null; // normal cursor.
        }

        public void SetWaitCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }
    }
}
