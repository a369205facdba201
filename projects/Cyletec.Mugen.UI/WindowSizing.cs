using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Keeps a borderless window, when maximized, inside the work area of its monitor, so it does
    /// not cover the task bar (InstallerDesktopWindow calls it once its handle exists). Uses the
    /// monitor calls and structures of <see cref="MugenWindowBase"/>.
    /// </summary>
    public static class WindowSizing
    {
        private const int WM_GETMINMAXINFO = 0x0024;
        private const int MONITOR_DEFAULTTONEAREST = 2;

        public static void WindowInitialized(Window window)
        {
            HwndSource.FromHwnd(new WindowInteropHelper(window).Handle)?.AddHook(WindowProc);
        }

        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETMINMAXINFO)
            {
                var info = (MugenWindowBase.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MugenWindowBase.MINMAXINFO));
                IntPtr monitor = MugenWindowBase.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
                if (monitor != IntPtr.Zero)
                {
                    var monitorInfo = new MugenWindowBase.MONITORINFO();
                    MugenWindowBase.GetMonitorInfo(monitor, monitorInfo);
                    MugenWindowBase.RECT work = monitorInfo.rcWork;
                    MugenWindowBase.RECT whole = monitorInfo.rcMonitor;
                    info.ptMaxPosition.X = work.left - whole.left;
                    info.ptMaxPosition.Y = work.top - whole.top;
                    info.ptMaxSize.X = work.right - work.left;
                    info.ptMaxSize.Y = work.bottom - work.top;
                }
                Marshal.StructureToPtr(info, lParam, true);
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
