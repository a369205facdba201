/*
 * Declares Win32 structures, user32 imports and message constants for handling a window natively.
 * MonitorFromWindow yields a monitor handle that GetMonitorInfo reads. SendMessage and
 * DefWindowProc send or default-handle messages such as WM_GETMINMAXINFO, whose data is a
 * MINMAXINFO.
 */
using System;
using System.Runtime.InteropServices;

namespace Cyletec.Mugen.Native
{
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>
    /// Field order must match the native MINMAXINFO, since a C# struct is laid out sequentially by
    /// default when it is marshalled.
    /// </summary>
    public struct MINMAXINFO
    {
        public POINT ptReserved;
        public POINT ptMaxSize;
        public POINT ptMaxPosition;
        public POINT ptMinTrackSize;
        public POINT ptMaxTrackSize;
    }

    public static class User32
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);


        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);


        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        /// <summary>
        /// EntryPoint binds explicitly to the wide-character export rather than letting CharSet
        /// pick it.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "DefWindowProcW", CharSet = CharSet.Unicode)]
        public static extern IntPtr DefWindowProc(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

    }

    public static class Win32
    {
        public const int MONITOR_DEFAULTTONEAREST = 0x00000002;
        public const int WM_GETMINMAXINFO = 0x0024;
        public const int WM_WINDOWPOSCHANGING = 0x0046;
        public const int WM_SYSCOMMAND = 0x0112;
        public const int NC_CALCSIZE = 0x0083;
        public const int NC_ACTIVATE = 0x0086;
        public const int SC_SIZE = 0xF000;
        public const int HREDRAW = 0x0100;
        public const int VREDRAW = 0x0200;
        /// <summary>
        /// Both redraw bits combined: 0x0100 | 0x0200 gives 0x0300.
        /// </summary>
        public const int REDRAW = HREDRAW | VREDRAW;
    }
}
