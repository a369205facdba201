using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyletec.NDI.UI.Dialogs
{
    /// <summary>
    /// Interface to provide methods to display simple popups.
    /// </summary>
    public interface IMessageDispatcher
    {
        /// <summary>
        /// Shows a standard blocking message-popup to the user
        /// </summary>
        /// <param name="title">The message title.</param>
        /// <param name="message">The message body.</param>
        /// <param name="buttons">The buttons the user may press to close it.</param>
        /// <param name="icon">The message icon.</param>
        /// <returns>What button the user pressed.</returns>
        Task<PopupResult> Show(string title, string message, PopupButtons buttons, PopupIcon icon);
        
        /// <summary>
        /// Shows a generic error popup, containing a message.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <returns>What button the user pressed.</returns>
        Task<PopupResult> ShowError(string message);
        
        /// <summary>
        /// Shows a generic error popup, containing a message (and stack-trace for debug configurations).
        /// </summary>
        /// <param name="ex">The exception object.</param>
        /// <returns>What button the user pressed.</returns>
        Task<PopupResult> ShowError(System.Exception ex);

        /// <summary>
        /// Shows a blocking popup to the user with a main message and expander with a list of sub-messages.
        /// </summary>
        /// <param name="title">The message title.</param>
        /// <param name="message">The message body.</param>
        /// <param name="subMessages">The sub-messages to be shown in the blocking messages expander.</param>
        /// <param name="icon">The message icon.</param>
        /// <param name="buttons">The buttons the user may press.</param>
        /// <returns>Enum of the button the user may press.</returns>
        Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, PopupButtons buttons, PopupIcon icon);

        /// <summary>
        /// Shows a blocking popup to the user with a main message and expander with a list of sub-messages.
        /// </summary>
        /// <param name="title">The message title.</param>
        /// <param name="message">The message body.</param>
        /// <param name="subMessages">The sub-messages to be shown in the blocking messages expander.</param>
        /// <param name="icon">The message icon.</param>
        /// <param name="buttons">The buttons the user may press.</param>
        /// <returns>Enum of the button the user may press.</returns>
        Task<PopupResult> ShowMessageWithSubMessages(string title, string message, IEnumerable<MessageWithSubMessagesPopup.SubMessage> subMessages, IEnumerable<PopupButton> buttons, PopupIcon icon);
    }
}
