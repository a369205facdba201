/*
 * Main application window that closes through an exit-confirmation path, opens dialogs through
 * DialogShell, and shows the About view after a fixed key sequence. Unity injects EventAggregator,
 * ApplicationState and PopupManager as properties, and setting ApplicationState also sets the
 * title. Once the native window exists, a message hook routes close and session-end messages into
 * OnCloseClick and SystemEvents_SessionEnding. ViewClose marks the application as shutting down so
 * that later close messages pass through.
 */
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Infrastructure;
using Cyletec.NDI.Infrastructure.Events;
using Cyletec.NDI.UI;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Unity;

namespace Cyletec.Mugen
{
  public partial class InstallerDesktopWindow : System.Windows.Window, IView
  {
    private IApplicationContext _applicationState;
    /// <summary>
    /// Holds at most Code.Length of the most recent key-ups, oldest first.
    /// </summary>
    private readonly Queue<Key> _keySequence = new Queue<Key>();
    private WindowState _windowStateBeforeMinimize;
    private static readonly Key[] Code = new Key[]
    {
      Key.Up,
      Key.Up,
      Key.Down,
      Key.Down,
      Key.Left,
      Key.Right,
      Key.Left,
      Key.Right,
      Key.B,
      Key.A,
      Key.B,
      Key.A,
      Key.Enter
    };

    public InstallerDesktopWindow()
    {
      this.InitializeComponent();
      this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
      this.WindowStyle = WindowStyle.None;
      this.SourceInitialized += new EventHandler(this.Window1_SourceInitialized);
      this.KeyUp += new KeyEventHandler(this.OnWindowKeyUp);
      this.ShowInTaskbar = true;
    }

    /// <summary>
    /// Does nothing once shutdown has begun; otherwise marks it, closes the window and ends the
    /// application with exit code 0.
    /// </summary>
    private void SystemEvents_SessionEnding()
    {
      if (this.ApplicationState.IsShuttingDown)
        return;
      this.ViewClose();
      System.Windows.Application.Current.Shutdown(0);
    }

    /// <summary>
    /// Runs from the ApplicationState setter, so the context it reads is always set here.
    /// </summary>
    private void SetTitle()
    {
      string str = "Cyletec Dev Interface";
      if (this.ApplicationState.IsInternal)
        str += " (internal)";
      this.Title = str;
    }

    /// <summary>
    /// Sliding-window match: each key-up is appended and the oldest is dropped beyond 13 entries.
    /// The queue therefore equals Code exactly when the last 13 key-ups match it in order; one
    /// stray key breaks the match until the whole sequence is typed again.
    /// </summary>
    private void OnWindowKeyUp(object sender, KeyEventArgs e)
    {
      this._keySequence.Enqueue(e.Key);
      if (this._keySequence.Count > InstallerDesktopWindow.Code.Length)
        this._keySequence.Dequeue();
      if (!Enumerable.SequenceEqual<Key>((IEnumerable<Key>) this._keySequence, (IEnumerable<Key>) InstallerDesktopWindow.Code))
        return;
      ((ApplicationViewModel) this.DataContext).ShowAbout();
    }

    private void Window1_SourceInitialized(object sender, EventArgs e)
    {
      // The HWND exists only after SourceInitialized, so the hook cannot be added in the
      // constructor.
      WindowSizing.WindowInitialized((Window) this);
      (PresentationSource.FromVisual((Visual) this) as HwndSource).AddHook(new HwndSourceHook(this.WndProc));
    }

    /// <summary>
    /// Message 16 is intercepted unless shutdown or exception handling is under way, so closing
    /// goes through OnCloseClick's confirmation, and handled stops default processing. Message 17
    /// runs the session-end path. Every path returns zero.
    /// </summary>
    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      if (msg == 16)
      {
        if (!this.ApplicationState.IsShuttingDown && !App.HandlingException)
        {
          this.OnCloseClick((object) this, new RoutedEventArgs());
          handled = true;
        }
      }
      else if (msg == 17)
      {
        this.SystemEvents_SessionEnding();
        handled = true;
      }
      return IntPtr.Zero;
    }

    /// <summary>
    /// Sets IsShuttingDown before Close, so any later message 16 reaching WndProc passes through
    /// instead of re-entering OnCloseClick.
    /// </summary>
    public void ViewClose()
    {
      this.ApplicationState.IsShuttingDown = true;
      Logger.Instance.Log("Main window closing...", ErrorLevel.Debug, true);
      this.Close();
    }

    public void ActivateWindow()
    {
      this.Activate();
    }

    public void ShowDialog(string controlName, bool fullSize = false)
    {
      new DialogShell(controlName, fullSize)
      {
        DataContext = this.DataContext
      }.ShowDialog();
    }

    public void ShowDialog(string controlName, IViewModelDialog vm, bool fullSize = false)
    {
      DialogShell dialogShell = new DialogShell(controlName, fullSize);
      dialogShell.DataContext = (object) vm;
      vm.DialogView = (IView) dialogShell;
      dialogShell.ShowDialog();
    }

    public void ShowDialog(UserControl control, IViewModelDialog vm, bool fullSize)
    {
      DialogShell dialogShell = new DialogShell(control, fullSize);
      dialogShell.DataContext = (object) vm;
      vm.DialogView = (IView) dialogShell;
      dialogShell.ShowDialog();
    }

    private void MaximizeOrRestore()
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

    private void OnMinimizeClick(object sender, EventArgs e)
    {
      this._windowStateBeforeMinimize = this.WindowState;
      this.WindowState = WindowState.Minimized;
    }

    private void OnMaximizeRestoreClick(object sender, EventArgs e)
    {
      this.MaximizeOrRestore();
    }

    /// <summary>
    /// Subscribers to ApplicationExitingEvent add warning texts to the list. If any were added, the
    /// confirmation question is appended, all texts are shown separated by blank lines, and No
    /// cancels the exit. Otherwise, or on Yes, ApplicationExitEvent is published and the
    /// application shuts down.
    /// </summary>
    private async void OnCloseClick(object sender, RoutedEventArgs e)
    {
      IEventAggregator eventAggregator = this.EventAggregator;
      List<string> strList = new List<string>();
      eventAggregator.GetEvent<ApplicationExitingEvent>().Publish(strList);
      if (EnumerableExtensions.Any((System.Collections.IEnumerable) strList))
      {
        strList.Add(Localization.InstallerDesktopView_ConfirmExit);
        if (await this.PopupManager.Show(Localization.Titles_ConfirmExit, string.Join("\r\n\r\n", (IEnumerable<string>) strList), PopupButtons.YesNo, PopupIcon.Exclamation) == PopupResult.No)
          return;
      }
      eventAggregator.GetEvent<ApplicationExitEvent>().Publish();
      this.ViewClose();
      System.Windows.Application.Current.Shutdown(0);
    }

    /// <summary>
    /// A ContextMenu is not in the window's visual tree, so it gets the DataContext explicitly
    /// before opening below the button.
    /// </summary>
    private void OnSettingsClick(object sender, RoutedEventArgs e)
    {
      if (!(sender is ToggleButton toggleButton))
        return;
      toggleButton.ContextMenu.DataContext = this.DataContext;
      toggleButton.ContextMenu.PlacementTarget = (UIElement) toggleButton;
      toggleButton.ContextMenu.Placement = PlacementMode.Bottom;
      toggleButton.ContextMenu.IsOpen = true;
    }

    /// <summary>
    /// Unchecks the settings toggle when its menu closes, keeping the button state in step with the
    /// menu.
    /// </summary>
    private void ContextMenu_Closed(object sender, RoutedEventArgs e)
    {
      this.buttonSettings.IsChecked = new bool?(false);
    }

    [Dependency]
    public IEventAggregator EventAggregator { get; set; }

    [Dependency]
    public IApplicationContext ApplicationState
    {
      get
      {
        return this._applicationState;
      }
      set
      {
        this._applicationState = value;
        this.SetTitle();
      }
    }

    [Dependency]
    public IPopupManager PopupManager { get; set; }
  }
}
