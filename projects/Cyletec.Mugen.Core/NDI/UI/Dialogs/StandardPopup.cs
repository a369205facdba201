using System;

namespace Cyletec.NDI.UI.Dialogs
{
  /// <summary>
  /// A popup with zero or more buttons where the result is an instance of <see cref="PopupResult"/>.
  /// </summary>
  public abstract class StandardPopup : Popup<PopupResult>
  {
    public StandardPopup() { }

    public StandardPopup(string buttonText)
    {
      // Close with no argument closes with the default PopupResult, and this button is the default
      // button.
      Buttons.Add(new PopupButton(buttonText, new Action(Close)));
    }
  }
}
