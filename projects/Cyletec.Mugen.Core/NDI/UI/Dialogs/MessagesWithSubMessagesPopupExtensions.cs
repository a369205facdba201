/*
 * Builds a MessageWithSubMessagesPopup, which is a message plus an optional list of sub-messages,
 * and shows it through IPopupManager. One overload turns a PopupButtons value into OK, Yes, No and
 * Cancel buttons in the same order as the plain message helpers. The other overload takes
 * PopupButton objects built by the caller. Both copy the sub-messages in order and return the
 * manager's task, which completes when the popup closes.
 */
using Cyletec.Mugen;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Cyletec.Mugen.Localization;

namespace Cyletec.NDI.UI.Dialogs
{
  public static class MessagesWithSubMessagesPopupExtensions
  {
    public static Task<PopupResult> Show(this IPopupManager popupManager, string title,
      string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages,
      PopupButtons buttons, PopupIcon icon)
    {
      MessageWithSubMessagesPopup popup = new MessageWithSubMessagesPopup();

      if (buttons == PopupButtons.OK || buttons == PopupButtons.OKCancel)
      {
        // Button labels come from the statically imported Localization members, not from the
        // Labels resources used by MessagePopupExtensions.
        popup.Buttons.Add(new PopupButton(InstallerViewModel_OK, new RelayCommand(() => popup.Close(PopupResult.OK)), true));
      }

      if (buttons == PopupButtons.YesNo || buttons == PopupButtons.YesNoCancel)
      {
        popup.Buttons.Add(new PopupButton(InstallerViewModel_YES, new RelayCommand(() => popup.Close(PopupResult.Yes)), true));
        popup.Buttons.Add(new PopupButton(InstallerViewModel_NO, new RelayCommand(() => popup.Close(PopupResult.No)), false));
      }

      if (buttons == PopupButtons.OKCancel || buttons == PopupButtons.YesNoCancel)
      {
        popup.Buttons.Add(new PopupButton(InstallerViewModel_Cancel, new RelayCommand(() => popup.Close(PopupResult.Cancel)), false) { IsSecondary = true });
      }

      popup.Title = title;
      popup.Message = message;
      popup.Icon = icon;
      // A null or empty sequence leaves SubMessages empty; otherwise entries are added one by one
      // in enumeration order.
      if (subMessages != null && subMessages.Any()) {
        foreach (var sm in subMessages)
          popup.SubMessages.Add(sm);
      }

      return popupManager.Show(popup);
    }

    /// <summary>
    /// buttons must not be null. It is enumerated twice: once to fill in missing commands and once
    /// to add the buttons to the popup.
    /// </summary>
    public static Task<PopupResult> Show(this IPopupManager popupManager, string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, IEnumerable<PopupButton> buttons, PopupIcon icon)
    {
      MessageWithSubMessagesPopup popup = new MessageWithSubMessagesPopup();

      foreach (PopupButton button in buttons.Where(b => b.Command == null))
      {
        // A button without a command gets one that closes the popup with the default PopupResult
        // value, and the caller's PopupButton object is changed in place. A button that already
        // has a command closes the popup only if that command does.
        button.Command = new RelayCommand(() => popup.Close());
      }

      foreach (PopupButton button in buttons)
      {
        popup.Buttons.Add(button);
      }

      popup.Title = title;
      popup.Message = message;
      popup.Icon = icon;
      if (subMessages != null && subMessages.Any())
      {
        foreach (var sm in subMessages)
          popup.SubMessages.Add(sm);
      }
      return popupManager.Show(popup);
    }
  }
}
