using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyletec.NDI.UI.Dialogs
{
#pragma warning disable 1591 // don't require public type comments
  /// <summary>
  /// Forwards each call unchanged to the static MessagePopup and MessageWithSubMessagesPopup
  /// methods, so consumers can depend on IMessageDispatcher instead of the static popups.
  /// </summary>
  public class DefaultMessageDispatcher : IMessageDispatcher
  {
    public Task<PopupResult> Show(string title, string message, PopupButtons buttons, PopupIcon icon)
    {
      return MessagePopup.Show(title, message, buttons, icon);
    }

    public Task<PopupResult> ShowError(System.Exception ex)
    {
      return MessagePopup.ShowError(ex);
    }

    public Task<PopupResult> ShowError(string message)
    {
      return MessagePopup.ShowError(message);
    }

    public Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, PopupButtons buttons, PopupIcon icon)
    {
      return MessageWithSubMessagesPopup.Show(title, message, subMessages, buttons, icon);
    }

    public Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, IEnumerable<PopupButton> buttons, PopupIcon icon)
    {
      return MessageWithSubMessagesPopup.Show(title, message, subMessages, buttons, icon);
    }
  }
#pragma warning restore 1591 // return commenting requirement
}
