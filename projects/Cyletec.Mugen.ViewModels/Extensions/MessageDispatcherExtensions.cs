/*
 * Adds a two-argument Show overload to IMessageDispatcher that forwards to the full Show with an
 * OK button and the info icon.
 */
using System.Threading.Tasks;

namespace Cyletec.NDI.UI.Dialogs
{
    public static class MessageDispatcherExtensions
    {
        /// <summary>A message with an OK button.</summary>
        public static Task<PopupResult> Show(this IMessageDispatcher dispatcher, string title, string message)
        {
            return dispatcher.Show(title, message, PopupButtons.OK, PopupIcon.Info);
        }
    }
}
