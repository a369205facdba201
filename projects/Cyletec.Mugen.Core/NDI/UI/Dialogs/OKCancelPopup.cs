using Cyletec.Mugen;
using Cyletec.NDI.UI.Resources;

namespace Cyletec.NDI.UI.Dialogs
{
  /// <summary>
  /// A popup with 'OK' and 'Cancel' buttons. Allows user to customise button text.
  /// </summary>
  public class OKCancelPopup : OKPopup
  {
    public OKCancelPopup()
    { 
      // The base constructor has already added OK, so inserting at index 0 puts Cancel before it.
      Buttons.Insert(0, new PopupButton(Labels.Cancel, new RelayCommand(Cancel, CanCancel), false) { IsSecondary = true });
    }

    public OKCancelPopup(string buttonText) : base(buttonText)
    {
    }

    /// <summary>
    /// Closes popup with <see cref="PopupResult.Cancel"/> result.
    /// </summary>
    public virtual void Cancel()
    {
      Close(PopupResult.Cancel);
    }

    /// <summary>
    /// Override to disable the Cancel button.
    /// </summary>
    public virtual bool CanCancel()
    {
      return true;
    }
  }
}
