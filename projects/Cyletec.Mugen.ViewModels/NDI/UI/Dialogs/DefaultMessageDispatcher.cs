using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyletec.Mugen;

namespace Cyletec.NDI.UI.Dialogs
{
#pragma warning disable 1591 // don't require public type comments
  /// <summary>
  /// The desktop program's dispatcher: each message is shown as a popup through the popup manager,
  /// so consumers can depend on IMessageDispatcher instead of the popups. A message whose id has a
  /// registered interceptor goes to the interceptor instead.
  /// </summary>
  public class DefaultMessageDispatcher : IMessageDispatcher
  {
    private readonly IPopupManager _popupManager;
    private readonly Dictionary<int, Func<string, PopupResult>> _interceptors = new Dictionary<int, Func<string, PopupResult>>();

    public DefaultMessageDispatcher(IPopupManager popupManager)
    {
      _popupManager = popupManager;
    }

    /// <summary>
    /// Asks the user for a folder; set by the WPF layer to its folder picker (null: no folder).
    /// </summary>
    public static Func<Task<string>> FolderPicker { get; set; }

    public Task<PopupResult> Show(string title, string message, PopupButtons buttons, PopupIcon icon, int id = 0)
    {
      return Intercept(message, id) ?? _popupManager.Show(title, message, buttons, icon);
    }

    public Task<PopupResult> ShowError(Exception ex, int id = 0)
    {
      return Intercept(ex.Message, id) ?? _popupManager.ShowError(ex);
    }

    public Task<PopupResult> ShowError(string message, int id = 0)
    {
      return Intercept(message, id) ?? _popupManager.ShowError(message);
    }

    public Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, PopupButtons buttons, PopupIcon icon)
    {
      return _popupManager.Show(title, message, subMessages, buttons, icon);
    }

    public Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, IEnumerable<PopupButton> buttons, PopupIcon icon)
    {
      return _popupManager.Show(title, message, subMessages, buttons, icon);
    }

    public Task<string> GetDirectoryAsync()
    {
      return FolderPicker != null ? FolderPicker() : Task.FromResult<string>(null);
    }

    public void Log(string message)
    {
      Logger.Instance.Log(message, ErrorLevel.Info);
    }

    public void RegisterInterceptor(int id, Func<string, PopupResult> action)
    {
      _interceptors[id] = action;
    }

    /// <summary>The interceptor's answer for a message with a registered id, else null (show it).</summary>
    private Task<PopupResult> Intercept(string message, int id)
    {
      Func<string, PopupResult> interceptor;
      if (id != 0 && _interceptors.TryGetValue(id, out interceptor))
      {
        return Task.FromResult(interceptor(message));
      }

      return null;
    }
  }
#pragma warning restore 1591 // return commenting requirement
}
