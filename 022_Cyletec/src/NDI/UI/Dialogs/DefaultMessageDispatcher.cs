using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Cyletec.Mugen;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Cyletec.NDI.UI.Dialogs
{
#pragma warning disable 1591 // don't require public type comments
  /// <summary>
  /// Forwards each call unchanged to the popup manager's MessagePopup and MessageWithSubMessagesPopup
  /// extensions, so consumers can depend on IMessageDispatcher instead of the popups. A message
  /// whose id has an interceptor is answered by it instead.
  /// </summary>
  public class DefaultMessageDispatcher : IMessageDispatcher
  {
    private readonly IPopupManager _popupManager;
    private readonly Dictionary<int, System.Func<string, PopupResult>> _interceptors = new Dictionary<int, System.Func<string, PopupResult>>();

    public DefaultMessageDispatcher(IPopupManager popupManager)
    {
      _popupManager = popupManager;
    }

    public Task<PopupResult> Show(string title, string message, PopupButtons buttons, PopupIcon icon, int id = 0)
    {
      if (TryIntercept(id, message, out var result))
        return result;
      return _popupManager.Show(title, message, buttons, icon);
    }

    public Task<PopupResult> ShowError(System.Exception ex, int id = 0)
    {
      if (TryIntercept(id, ex.Message, out var result))
        return result;
      return _popupManager.ShowError(ex);
    }

    public Task<PopupResult> ShowError(string message, int id = 0)
    {
      if (TryIntercept(id, message, out var result))
        return result;
      return _popupManager.ShowError(message);
    }

    public Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, PopupButtons buttons, PopupIcon icon)
    {
      return _popupManager.Show(title, message, subMessages, buttons, icon);
    }

    public Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, IEnumerable<PopupButton> buttons, PopupIcon icon)
    {
      return _popupManager.Show(title, message, subMessages, buttons, icon);
    }

    /// <summary>
    /// Asks for a folder with the folder picker over the main window; cancelling gives an empty string.
    /// </summary>
    public Task<string> GetDirectoryAsync()
    {
      return Application.Current.Dispatcher.InvokeAsync(() =>
      {
        using (var dialog = new CommonOpenFileDialog { IsFolderPicker = true })
        {
          return dialog.ShowDialog(Application.Current.MainWindow) == CommonFileDialogResult.Ok ? dialog.FileName : string.Empty;
        }
      }).Task;
    }

    public void Log(string message)
    {
      Logger.Instance.Log(message, ErrorLevel.Info);
    }

    /// <summary>
    /// Registering the same id again replaces the earlier interceptor; id 0 is never intercepted.
    /// </summary>
    public void RegisterInterceptor(int id, System.Func<string, PopupResult> action)
    {
      _interceptors[id] = action;
    }

    private bool TryIntercept(int id, string message, out Task<PopupResult> result)
    {
      result = null;
      if (id == 0 || !_interceptors.TryGetValue(id, out var interceptor))
        return false;
      result = Task.FromResult(interceptor(message));
      return true;
    }
  }
#pragma warning restore 1591 // return commenting requirement
}
