/*
 * A message popup that can also carry a list of titled sub-messages. The list is created on first
 * access, so AnySubMessage and bindings never see null.
 */
namespace Cyletec.NDI.UI.Dialogs {
    public class MessageWithSubMessagesPopup : MessagePopup {
        NDIObservableCollection<SubMessage> _subMessages;

        /// <summary>
        /// Internal, so code outside this assembly cannot create it directly.
        /// </summary>
        internal MessageWithSubMessagesPopup (){
        }

        /// <summary>
        /// Reading this creates the list if needed, and no change notification is raised for it
        /// when items are added.
        /// </summary>
        public bool AnySubMessage {
            get {
                return SubMessages.Count != 0;
            }
        }

        public NDIObservableCollection<SubMessage> SubMessages {
            get {
                if(_subMessages == null) {
                    _subMessages = new NDIObservableCollection<SubMessage>();
                }
                return _subMessages;
            }
        }

        public override void CopyToClipboard() {
            // Only the main Message is copied, and sub-messages are left out; when it is null or
            // empty the clipboard keeps its earlier contents.
            if(string.IsNullOrEmpty(Message))
                return;

            System.Windows.Clipboard.SetText(Message);
        }

        public class SubMessage {
            public string Title { get; set; }
            public string Message { get; set; }

            public SubMessage(string title, string message) {
                Title = title;
                Message = message;
            }
        }
    }
}
