using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using static Cyletec.Mugen.MugenWindowBase;


namespace Cyletec.Mugen.Native
{
	/// <summary>
	/// User32 API p/Invokes
	/// </summary>
	public static class User32
	{
		/// <summary>
		/// The SendMessage function sends the specified message to a window or windows. It calls the window procedure for the specified window and does not return until the window procedure has processed the message. To send a message and return immediately, use the SendMessageCallback or SendNotifyMessage function. To post a message to a thread's message queue and return immediately, use the PostMessage or PostThreadMessage function.
		/// </summary>
		/// <param name="hWnd">
		/// A handle to the window whose window procedure will receive the message. If this parameter is HWND_BROADCAST  ((HWND)0xffff), the message is sent to all top-level windows in the system, including disabled or invisible unowned windows, overlapped windows, and pop-up windows; but the message is not sent to child windows.
		/// Message sending is subject to UIPI. The thread of a process can send messages only to message queues of the threads of processes at the same or lesser integrity level.
		/// </param>
		/// <param name="Msg">The message to be sent.</param>
		/// <param name="wParam">Additional message-specific information.</param>
		/// <param name="lParam">Additional message-specific information.</param>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);


		/// <summary>
		/// The MonitorFromWindow function retrieves a handle to the display monitor that has the largest area of intersection with the bounding rectangle of a specified window.
		/// </summary>
		/// <param name="handle">
		/// A handle to the window of interest.
		/// </param>
		/// <param name="flags">
		/// Determines the function's return value if the window does not intersect any display monitor. This parameter can be one of the following values.
		/// MONITOR_DEFAULTTONEAREST, MONITOR_DEFAULTTONULL, MONITOR_DEFAULTTOPRIMARY
		/// </param>
		/// <returns>
		/// The return value is an HMONITOR handle to the display monitor that has the largest area of intersection with the bounding rectangle of the specified window. If the window does not intersect any display monitor, the return value depends on the value of dwFlags.
		/// </returns>
		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);


		/// <summary>
		/// Gets Monitor Information.
		/// </summary>
		/// <param name="hMonitor">Monitor identifier.</param>
		/// <param name="lpmi">MONITORINFO structure.</param>
		/// <returns>True if device context was bound.</returns>
		[DllImport("User32.dll", CharSet = CharSet.Auto)]
		public static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);


		/// <summary>
		/// Default Window Proceedure.
		/// </summary>
		/// <param name="hWnd">Window Handle</param>
		/// <param name="Msg">Message</param>
		/// <param name="wParam">wParam</param>
		/// <param name="lParam">lParam</param>
		/// <returns>Result of Message</returns>
		[DllImport("user32.dll", EntryPoint = "DefWindowProcW", CharSet = CharSet.Unicode)]
		public static extern IntPtr DefWindowProc(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
	}


	/// <summary>
	/// <para>The RECT structure defines a rectangle by the coordinates of its upper-left and lower-right corners.</para>
	/// </summary>
	public struct RECT
	{
		/// <summary>
		/// <para>The Left Value of the Rectangle.</para>
		/// <para>Specifies the x-coordinate of the upper-left corner of the rectangle.</para>
		/// </summary>
		public int left;

		/// <summary>
		/// <para>The Top Value of the Rectangle.</para>
		/// <para>Specifies the y-coordinate of the upper-left corner of the rectangle.</para>
		/// </summary>
		public int top;

		/// <summary>
		/// <para>The Right Value of the Rectangle.</para>
		/// <para>Specifies the x-coordinate of the lower-right corner of the rectangle.</para>
		/// </summary>
		public int right;

		/// <summary>
		/// <para>The Bottom Value of the Rectangle.</para>
		/// <para>Specifies the y-coordinate of the lower-right corner of the rectangle.</para>
		/// </summary>
		public int bottom;
	}


	/// <summary>
	/// The MINMAXINFO structure contains information about a window's maximized size and position and its minimum and maximum tracking size.
	/// </summary>
	public struct MINMAXINFO
	{
		/// <summary>
		/// This member is reserved.
		/// </summary>
		public POINT ptReserved;


		/// <summary>
		/// The maximized width (POINT.x) and the maximized height (POINT.y) of the window. For top-level windows, this value is based on the width of the primary monitor.
		/// </summary>
		public POINT ptMaxSize;


		/// <summary>
		/// The position of the left side of the maximized window (POINT.x) and the position of the top of the maximized window (POINT.y). For top-level windows, this value is based on the position of the primary monitor.
		/// </summary>
		public POINT ptMaxPosition;


		/// <summary>
		/// The minimum tracking width (POINT.x) and the minimum tracking height (POINT.y) of the window. This value can be obtained programmatically from the system metrics SM_CXMINTRACK and SM_CYMINTRACK (see GetSystemMetrics).
		/// </summary>
		public POINT ptMinTrackSize;


		/// <summary>
		/// The maximum tracking width (POINT.x) and the maximum tracking height (POINT.y) of the window. This value is based on the size of the virtual screen and can be obtained programmatically from the system metrics SM_CXMAXTRACK and SM_CYMAXTRACK (see GetSystemMetrics).
		/// </summary>
		public POINT ptMaxTrackSize;
	}


	// CONSTANTS
	/// <summary>
	/// <para>Win32 Constants for Specific Features.</para>
	/// </summary>
	public static class Win32
	{
		/// <summary>
		/// Monitor is closes to specified point or rectangle.
		/// </summary>
		public const int MONITOR_DEFAULTTONEAREST = 2;

		/// <summary>
		/// Sent prior to displaying a maximized window or when the size or position of a window is about to change. A window can override the default maximized size and position, or the default minimum or maximum tracking size.
		/// </summary>
		public const int WM_GETMINMAXINFO = 0x24;

		/// <summary>
		/// Sent to a window whose size, position, or place in the Z order is about to change as a result of a call to the SetWindowPos function or another window-management function.
		/// </summary>
		public const int WM_WINDOWPOSCHANGING = 0x46;

		/// <summary>
		/// A window receives this message when the user chooses a command from the Window menu (formerly known as the system or control menu) or when the user chooses the maximize button, minimize button, restore button, or close button.
		/// </summary>
		public const int WM_SYSCOMMAND = 0x112;

		/// <summary>
		/// Sent when the size and position of a window's client area must be calculated.
		/// </summary>
		public const int NC_CALCSIZE = 0x83;

		/// <summary>
		/// The WM_NCACTIVATE message is sent to a window when its nonclient area needs to be changed to indicate an active or inactive state.
		/// </summary>
		public const int NC_ACTIVATE = 0x86;

		/// <summary>
		/// Size Command for System Menu.
		/// </summary>
		public const int SC_SIZE = 0xF000;

		/// <summary>
		/// Redraws the entire window if a movement or size adjustment changes the width of the client area.
		/// </summary>
		public const int HREDRAW = 0x0100;

		/// <summary>
		/// Redraws the entire window if a movement or size adjustment changes the height of the client area.
		/// </summary>
		public const int VREDRAW = 0x0200;

		/// <summary>
		/// The combination of the values HREDRAW and VREDRAW, which are used to specify redrawing specifically for the width and height of the client area.
		/// </summary>
		public const int REDRAW = (HREDRAW | VREDRAW);
	}
}
