/*
 * Hosts a UserControl in a dialog window. Every constructor ends in the UserControl overload of
 * Initialization, which loads the XAML, points the inherited content slot at DialogContentControl,
 * optionally swaps in the control and optionally fixes the size.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cyletec.Mugen
{
  public partial class DialogShell : MugenWindowBase
  {
    private readonly int MAX_WIDTH = 1024;
    private readonly int MAX_HEIGHT = 600;

    public DialogShell()
    {
      this.Initialization(string.Empty, false);
    }

    public DialogShell(string controlName, bool fullSize = false)
    {
      this.Initialization(controlName, fullSize);
    }

    public DialogShell(UserControl control, bool fullSize = false)
    {
      this.Initialization(control, fullSize);
    }

    private void Initialization(string controlName = null, bool fullSize = false)
    {
      UserControl control = (UserControl) null;
      // A null or empty name skips reflection, leaving the dialog with only its XAML content.
      if (!string.IsNullOrEmpty(controlName))
        control = this.GetControlFromName(controlName);
      this.Initialization(control, fullSize);
    }

    private void Initialization(UserControl control = null, bool fullSize = false)
    {
      this.InitializeComponent();
      // Must come before SwitchViewControl, which writes into this content slot.
      this.WindowContentControl = this.DialogContentControl;
      this.Activate();
      this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
      if (control != null)
        this.SwitchViewControl(control);
      // With fullSize the window is set to an explicit 1024 by 600; otherwise the size is left as
      // it is.
      if (fullSize)
      {
        this.Width = (double) this.MAX_WIDTH;
        this.Height = (double) this.MAX_HEIGHT;
      }
      this.SourceInitialized += new System.EventHandler(this.OnInitializeWindowSource);
    }
  }
}
