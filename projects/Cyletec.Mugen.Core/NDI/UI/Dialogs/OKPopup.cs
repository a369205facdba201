using Cyletec.Mugen;
using Cyletec.NDI.UI.Resources;

namespace Cyletec.NDI.UI.Dialogs
{
  /// <summary>
  /// A popup with a single 'OK' button. Allows user to customise button text.
  /// </summary>
  public class OKPopup : StandardPopup
  {
    public OKPopup() : this(Labels.OK)
    {
    }

    string _buttonText = string.Empty;
    public OKPopup(string buttonText)
    {
      _buttonText = buttonText;

      // The command calls the virtual OK and CanOK, so subclasses can change how the popup closes
      // and when the button is enabled.
      Buttons.Add(new PopupButton(_buttonText, new RelayCommand(OK, CanOK), true));
    }

    /// <summary>
    /// Closes popup with <see cref="PopupResult.OK"/> result.
    /// </summary>
    public virtual void OK()
    {
      Close(PopupResult.OK);
    }

    public virtual bool CanOK()
    {
      return true;
    }
  }
}
