/*
 * Event arguments carrying a PopupResult that is fixed at construction.
 */
using System;

namespace Cyletec.NDI.UI.Dialogs
{
  public class PopupEventArgs : EventArgs
  {
    public PopupEventArgs(PopupResult result)
    {
      Result = result;
    }

    public PopupResult Result { get; private set; }
  }
}
