/*
 * A standard popup with a message and icon; copying puts the message text on the clipboard, and a
 * null or empty message leaves the clipboard untouched.
 */
using System.Windows;

namespace Cyletec.NDI.UI.Dialogs
{
  public class MessagePopup : StandardPopup
  {
    public override void CopyToClipboard()
    {
      if (string.IsNullOrEmpty(Message))
        return;

      Clipboard.SetText(Message);
    }

    public string Message
    {
      get; set;
    }

    public PopupIcon Icon
    {
      get; set;
    }

    public MessagePopup() { }
  }
}
