/*
 * Convenience extensions on IPopupManager that build a MessagePopup from a title, message, button
 * set and icon, then hand it to the manager to show. Each shorter overload fills in defaults and
 * forwards until the call reaches the five-argument ShowMessage. That overload creates the
 * buttons, sets the text and icon, and returns the manager's task. The task completes with the
 * PopupResult of the button that closes the popup.
 */
using Cyletec.Mugen;
using System;
using System.Threading.Tasks;
using Cyletec.NDI.UI.Resources;

namespace Cyletec.NDI.UI.Dialogs
{
  public static class MessagePopupExtensions
  {
    /// <summary>
    /// Only the exception's Message is shown; its type and stack trace are not passed on.
    /// </summary>
    public static Task<PopupResult> ShowError(this IPopupManager popupManager, Exception ex)
    {
      return popupManager.ShowError(ex.Message);
    }

    public static Task<PopupResult> ShowError(this IPopupManager popupManager, string message)
    {
      return popupManager.ShowMessage(Labels.Error, message, PopupButtons.OK, PopupIcon.Error);
    }

    public static Task<PopupResult> ShowQuestion(this IPopupManager popupManager, string title, string message)
    {
      return popupManager.ShowMessage(title, message, PopupButtons.YesNo, PopupIcon.Question);
    }

    /// <summary>
    /// Defaults to a single OK button and no icon.
    /// </summary>
    public static Task<PopupResult> ShowMessage(this IPopupManager popupManager, string title, string message)
    {
      return popupManager.ShowMessage(title, message, PopupButtons.OK);
    }

    public static Task<PopupResult> ShowMessage(this IPopupManager popupManager, string title, string message,
      PopupButtons buttons)
    {
      return popupManager.ShowMessage(title, message, buttons, PopupIcon.None);
    }

    /// <summary>
    /// Forwards unchanged to the full ShowMessage overload.
    /// </summary>
    public static Task<PopupResult> Show(this IPopupManager popupManager, string title, string message,
      PopupButtons buttons, PopupIcon icon)
    {
      return popupManager.ShowMessage(title, message, buttons, icon);
    }

    public static Task<PopupResult> ShowMessage(this IPopupManager popupManager, string title, string message,
      PopupButtons buttons, PopupIcon icon)
    {
      MessagePopup popup = new MessagePopup();

      // Buttons are added in a fixed order, so OKCancel gives [OK, Cancel] and YesNoCancel gives
      // [Yes, No, Cancel]. Any value other than the four checked here adds no buttons.
      if (buttons == PopupButtons.OK || buttons == PopupButtons.OKCancel)
      {
        // The first button added is flagged as default. Each command closes this popup with its
        // matching result, which completes the task returned below.
        popup.Buttons.Add(new PopupButton(Labels.OK, new RelayCommand(() => popup.Close(PopupResult.OK)), true));
      }

      if (buttons == PopupButtons.YesNo || buttons == PopupButtons.YesNoCancel)
      {
        popup.Buttons.Add(new PopupButton(Labels.Yes, new RelayCommand(() => popup.Close(PopupResult.Yes)), true));
        popup.Buttons.Add(new PopupButton(Labels.No, new RelayCommand(() => popup.Close(PopupResult.No)), false));
      }

      if (buttons == PopupButtons.OKCancel || buttons == PopupButtons.YesNoCancel)
      {
        // Cancel is marked secondary and is never the default.
        popup.Buttons.Add(new PopupButton(Labels.Cancel, new RelayCommand(() => popup.Close(PopupResult.Cancel)), false) { IsSecondary = true });
      }

      popup.Title = title;
      popup.Message = message;
      popup.Icon = icon;

      return popupManager.Show(popup);
    }
  }
}
