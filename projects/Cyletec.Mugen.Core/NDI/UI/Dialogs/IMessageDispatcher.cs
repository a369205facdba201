/*
 * Shows message, error and sub-message popups that each return a PopupResult, asks the user for a
 * directory, logs text, and lets interceptors be registered by id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyletec.NDI.UI.Dialogs
{
    public interface IMessageDispatcher
    {
        Task<PopupResult> Show(string title, string message, PopupButtons buttons, PopupIcon icon, int id = 0);
        Task<PopupResult> ShowError(string message, int id = 0);
        Task<PopupResult> ShowError(Exception ex, int id = 0);
        Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, PopupButtons buttons, PopupIcon icon);
        Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, IEnumerable<PopupButton> buttons, PopupIcon icon);
        Task<string> GetDirectoryAsync();

        void Log(string message);
        /// <summary>
        /// Registers a function from string to PopupResult under an int id, the same kind of id the
        /// show methods accept.
        /// </summary>
        void RegisterInterceptor(int id, Func<string, PopupResult> action);
    }
}
