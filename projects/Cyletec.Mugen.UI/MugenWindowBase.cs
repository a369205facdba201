/*
 * Base window that implements IView by opening DialogShell instances modally, and swaps
 * UserControls into a ContentControl that a subclass supplies through WindowContentControl. It
 * turns pointer positions over a border element into resize cursors and directions, and gates
 * title dragging, minimizing and maximizing on the window state. WinProc adjusts native sizing
 * messages: maximized bounds come from the nearest monitor's work area, and a pending size below
 * MinWidth/MinHeight is raised to them. The Win32 imports, constants and structs mirror the native
 * data those messages carry.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Cyletec.Mugen
{
  public class MugenWindowBase : Window, IView
  {
    /// <summary>
    /// Target of SwitchControl; it stays null until a subclass sets WindowContentControl, and
    /// switching before then returns false.
    /// </summary>
    private ContentControl contentControl;

    public ContentControl WindowContentControl
    {
      set
      {
        this.contentControl = value;
      }
    }

    void IView.ActivateWindow()
    {
      this.Activate();
    }

    /// <summary>
    /// Opens a modal DialogShell that shares this window's DataContext; the call returns only after
    /// the dialog closes.
    /// </summary>
    void IView.ShowDialog(string controlName, bool fullSize)
    {
      new DialogShell(controlName, fullSize)
      {
        DataContext = this.DataContext
      }.ShowDialog();
    }

    /// <summary>
    /// The view model becomes the dialog's DataContext and is given the dialog as its DialogView
    /// before ShowDialog blocks, so it holds the view for as long as the dialog is open.
    /// </summary>
    void IView.ShowDialog(string controlName, IViewModelDialog vm, bool fullSize)
    {
      DialogShell dialogShell = new DialogShell(controlName, fullSize);
      dialogShell.DataContext = (object) vm;
      vm.DialogView = (IView) dialogShell;
      dialogShell.ShowDialog();
    }

    void IView.ShowDialog(UserControl control, IViewModelDialog vm, bool fullSize)
    {
      DialogShell dialogShell = new DialogShell(control, fullSize);
      dialogShell.DataContext = (object) vm;
      vm.DialogView = (IView) dialogShell;
      dialogShell.ShowDialog();
    }

    void IView.ViewClose()
    {
      this.Close();
    }

    /// <summary>
    /// Null returns false without touching the content.
    /// </summary>
    public bool SwitchViewControl(UserControl control)
    {
      if (control != null)
        return this.SwitchControl(control);
      return false;
    }

    /// <summary>
    /// ReflectionHelper creates the object; anything that is not a UserControl comes back as null.
    /// </summary>
    public UserControl GetControlFromName(string controlName)
    {
      return ReflectionHelper.CreateObjectByName(controlName) as UserControl;
    }

    public bool SwitchViewControl(string controlName)
    {
      UserControl control = this.GetControlFromName(controlName);
      if (control == null)
        return false;
      return this.SwitchControl(control);
    }

    /// <summary>
    /// Assigns the control unless the slot already is that same object. Any exception, including a
    /// null slot when WindowContentControl was never set, is reported as false.
    /// </summary>
    private bool SwitchControl(UserControl control)
    {
      try
      {
        if (this.contentControl != control)
          this.contentControl.Content = (object) control;
        return true;
      }
      catch
      {
        return false;
      }
    }

    protected void OnInitializeWindowSource(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Resets to the arrow cursor only while the left button is up, so a resize cursor survives an
    /// ongoing drag.
    /// </summary>
    protected void OnMouseMove(object sender, MouseEventArgs e)
    {
      if (Mouse.LeftButton == MouseButtonState.Pressed)
        return;
      this.Cursor = Cursors.Arrow;
    }

    protected void ResizeWindow(ResizeDirection dir)
    {
    }

    private void ResetCursor(object sender, MouseEventArgs e)
    {
      if (MouseButtonState.Pressed == Mouse.LeftButton)
        return;
      this.Cursor = Cursors.Arrow;
    }

    /// <summary>
    /// Hit-tests the pointer against a 10-unit band inside sender's edges, testing corners first so
    /// they win over plain edges. Example: on an 800x600 element, (5, 595) has Y &gt; 590 and X
    /// &lt; 10, so it gives BottomLeft with a diagonal cursor, while (400, 5) gives Top.
    /// </summary>
    protected void Resize(object sender, MouseEventArgs e, bool resize)
    {
      FrameworkElement frameworkElement = sender as FrameworkElement;
      MugenWindowBase.ResizeDirection dir = MugenWindowBase.ResizeDirection.None;
      Point position = e.GetPosition((IInputElement) frameworkElement);
      double num1 = frameworkElement.ActualHeight - 10.0;
      double num2 = frameworkElement.ActualWidth - 10.0;
      if (position.Y < 10.0 && position.X < 10.0)
      {
        this.Cursor = Cursors.SizeNWSE;
        dir = MugenWindowBase.ResizeDirection.TopLeft;
      }
      else if (position.Y < 10.0 && position.X > num2)
      {
        this.Cursor = Cursors.SizeNESW;
        dir = MugenWindowBase.ResizeDirection.TopRight;
      }
      else if (position.Y > num1 && position.X < 10.0)
      {
        this.Cursor = Cursors.SizeNESW;
        dir = MugenWindowBase.ResizeDirection.BottomLeft;
      }
      else if (position.Y > num1 && position.X > num2)
      {
        this.Cursor = Cursors.SizeNWSE;
        dir = MugenWindowBase.ResizeDirection.BottomRight;
      }
      else if (position.Y < 10.0)
      {
        this.Cursor = Cursors.SizeNS;
        dir = MugenWindowBase.ResizeDirection.Top;
      }
      else if (position.Y > num1)
      {
        this.Cursor = Cursors.SizeNS;
        dir = MugenWindowBase.ResizeDirection.Bottom;
      }
      else if (position.X < 10.0)
      {
        this.Cursor = Cursors.SizeWE;
        dir = MugenWindowBase.ResizeDirection.Left;
      }
      else if (position.X > num2)
      {
        this.Cursor = Cursors.SizeWE;
        dir = MugenWindowBase.ResizeDirection.Right;
      }
      else
        this.ResetCursor(sender, e);
      // With resize false only the cursor changes; otherwise ResizeWindow receives the direction
      // and the event is marked handled so it stops routing.
      if (!resize || dir == MugenWindowBase.ResizeDirection.None)
        return;
      this.ResizeWindow(dir);
      e.Handled = true;
    }

    /// <summary>
    /// Only a Normal window reacts; maximized or minimized windows ignore border clicks.
    /// </summary>
    protected void OnBorderResize(object sender, MouseButtonEventArgs e)
    {
      if (this.WindowState != WindowState.Normal)
        return;
      this.Resize(sender, (MouseEventArgs) e, true);
    }

    /// <summary>
    /// Runs the same hit test on hover, updating the cursor without resizing.
    /// </summary>
    protected void OnBorderMouseMove(object sender, MouseEventArgs e)
    {
      if (this.WindowState != WindowState.Normal)
        return;
      this.Resize(sender, e, false);
    }

    /// <summary>
    /// Toggles between Normal and Maximized; a Minimized window keeps its state, but the cursor is
    /// still reset.
    /// </summary>
    protected void MaximizeOrRestore()
    {
      switch (this.WindowState)
      {
        case WindowState.Normal:
          this.WindowState = WindowState.Maximized;
          break;
        case WindowState.Maximized:
          this.WindowState = WindowState.Normal;
          break;
      }
      this.Cursor = Cursors.Arrow;
    }

    protected void OnTitleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // A drag starts only on a single press in Normal state, so double-clicks (ClickCount 2) fall
      // through; DragMove needs the left button to be down.
      if (e.ClickCount != 1 || e.ButtonState != MouseButtonState.Pressed || this.WindowState != WindowState.Normal)
        return;
      this.DragMove();
    }

    protected void OnMinimizeClick(object sender, EventArgs e)
    {
      this.WindowState = WindowState.Minimized;
    }

    protected void OnMaximizeRestoreClick(object sender, EventArgs e)
    {
      this.MaximizeOrRestore();
    }

    /// <summary>
    /// Native message hook with the HwndSourceHook signature. It returns zero unless a case sets
    /// another result, and sets handled only for messages it has fully processed.
    /// </summary>
    protected IntPtr WinProc(
      IntPtr hWnd,
      int msg,
      IntPtr wParam,
      IntPtr lParam,
      ref bool handled)
    {
      IntPtr zero = IntPtr.Zero;
      switch (msg)
      {
        // WMGetMinMaxInfo rewrites the struct behind lParam in place, and handled stops further
        // processing of it.
        case WM_GETMINMAXINFO:
          MugenWindowBase.WMGetMinMaxInfo(hWnd, lParam);
          handled = true;
          break;
        case WM_WINDOWPOSCHANGING:
          // Unless bit 2 of flags is set or the HWND has no Window root, the proposed size is
          // raised to MinWidth/MinHeight. Example: MinWidth 400 and cx 350 make cx 400 and mark
          // the message handled; with no change it is left unhandled.
          MugenWindowBase.WINDOWPOS structure = (MugenWindowBase.WINDOWPOS) Marshal.PtrToStructure(lParam, typeof (MugenWindowBase.WINDOWPOS));
          if ((structure.flags & 2) != 0 || ((Window) HwndSource.FromHwnd(hWnd).RootVisual) == null)
            return IntPtr.Zero;
          bool flag = false;
          if ((double) structure.cx < this.MinWidth)
          {
            structure.cx = (int) this.MinWidth;
            flag = true;
          }
          if ((double) structure.cy < this.MinHeight)
          {
            structure.cy = (int) this.MinHeight;
            flag = true;
          }
          if (!flag)
            return IntPtr.Zero;
          // Copies the clamped struct back into the native buffer so the system uses the new size.
          Marshal.StructureToPtr<MugenWindowBase.WINDOWPOS>(structure, lParam, true);
          handled = true;
          break;
        // WM_NCCALCSIZE handled with REDRAW (HREDRAW | VREDRAW): the whole window becomes client area
        // and is redrawn on every size change.
        case NC_CALCSIZE:
          handled = true;
          zero = (IntPtr) REDRAW;
          break;
      }
      return zero;
    }

    /// <summary>
    /// Fits a maximized window to the work area of the monitor nearest hWnd, with the position
    /// relative to that monitor. Example: a monitor spanning x 1920..3840 and y 0..1080, with a
    /// work area ending at y 1040, gives ptMaxPosition (0, 0) and ptMaxSize (1920, 1040). If no
    /// monitor is found, the struct is written back unchanged.
    /// </summary>
    protected static void WMGetMinMaxInfo(IntPtr hWnd, IntPtr lParam)
    {
      MugenWindowBase.MINMAXINFO structure = (MugenWindowBase.MINMAXINFO) Marshal.PtrToStructure(lParam, typeof (MugenWindowBase.MINMAXINFO));
      IntPtr hMonitor = MugenWindowBase.MonitorFromWindow(hWnd, 2);
      if (hMonitor != IntPtr.Zero)
      {
        MugenWindowBase.MONITORINFO lpmi = new MugenWindowBase.MONITORINFO();
        MugenWindowBase.GetMonitorInfo(hMonitor, lpmi);
        MugenWindowBase.RECT rcWork = lpmi.rcWork;
        MugenWindowBase.RECT rcMonitor = lpmi.rcMonitor;
        structure.ptMaxPosition.X = rcWork.left - rcMonitor.left;
        structure.ptMaxPosition.Y = rcWork.top - rcMonitor.top;
        structure.ptMaxSize.X = rcWork.right - rcWork.left;
        structure.ptMaxSize.Y = rcWork.bottom - rcWork.top;
      }
      Marshal.StructureToPtr<MugenWindowBase.MINMAXINFO>(structure, lParam, true);
    }

    [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "SendMessage")]
    private static extern IntPtr SendMessage(
      IntPtr hWnd,
      uint Msg,
      IntPtr wParam,
      IntPtr lParam);

    [DllImport("User32.dll", CharSet = CharSet.Auto, EntryPoint = "MonitorFromWindow")]
    internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

    [DllImport("User32.dll", CharSet = CharSet.Auto, EntryPoint = "GetMonitorInfo")]
    internal static extern bool GetMonitorInfo(
      IntPtr hMonitor,
      MugenWindowBase.MONITORINFO lpmi);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "DefWindowProcW")]
    public static extern IntPtr DefWindowProc(
      IntPtr hWnd,
      int Msg,
      IntPtr wParam,
      IntPtr lParam);

    private const double ResizeBorderTopThreshold = 10.0;

    private const double ResizeBorderBottomThreshold = 10.0;

    private const double ResizeBorderLeftThreshold = 10.0;

    private const double ResizeBorderRightThreshold = 10.0;

    private const int MONITOR_DEFAULTTONEAREST = 2;

    private const int WM_GETMINMAXINFO = 36;

    private const int WM_WINDOWPOSCHANGING = 70;

    private const int WM_SYSCOMMAND = 274;

    private const int NC_CALCSIZE = 131;

    private const int NC_ACTIVATE = 134;

    private const int SC_SIZE = 61440;

    private const int HREDRAW = 256;

    private const int VREDRAW = 512;

    private const int REDRAW = 768;

    public struct POINT
    {
      public int X;
      public int Y;

      public POINT(int x, int y)
      {
        this.X = x;
        this.Y = y;
      }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class MONITORINFO
    {
      /// <summary>
      /// cbSize is preset to the struct size, as GetMonitorInfo requires before it fills the rest.
      /// </summary>
      public int cbSize = Marshal.SizeOf(typeof (MugenWindowBase.MONITORINFO));
      public MugenWindowBase.RECT rcMonitor;
      public MugenWindowBase.RECT rcWork;
      public int dwFlags;
    }

    /// <summary>
    /// Field order matches the native layout that PtrToStructure and StructureToPtr copy, so fields
    /// must not be reordered or retyped.
    /// </summary>
    public struct MINMAXINFO
    {
      public MugenWindowBase.POINT ptReserved;
      public MugenWindowBase.POINT ptMaxSize;
      public MugenWindowBase.POINT ptMaxPosition;
      public MugenWindowBase.POINT ptMinTrackSize;
      public MugenWindowBase.POINT ptMaxTrackSize;
    }

    public struct RECT
    {
      public int left;
      public int top;
      public int right;
      public int bottom;
    }

    /// <summary>
    /// Result of Resize's hit test; None means the pointer is in the interior, away from every edge
    /// band.
    /// </summary>
    protected enum ResizeDirection
    {
      None = 0,
      Left = 1,
      Right = 2,
      Top = 3,
      TopLeft = 4,
      TopRight = 5,
      Bottom = 6,
      BottomLeft = 7,
      BottomRight = 8,
    }

    /// <summary>
    /// Read from and written back to lParam during WM_WINDOWPOSCHANGING; its layout must stay in
    /// native field order.
    /// </summary>
    internal struct WINDOWPOS
    {
      public IntPtr hwnd;
      public IntPtr hwndInsertAfter;
      public int x;
      public int y;
      public int cx;
      public int cy;
      public int flags;
    }
  }
}
