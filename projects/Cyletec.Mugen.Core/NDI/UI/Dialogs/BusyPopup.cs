/*
 * A popup view model that shows a changing status line and an optional description; as an
 * IProgress<string>, a long-running task can pass it progress messages that land in Text.
 */
using System;

namespace Cyletec.NDI.UI.Dialogs {
    public class BusyPopup : StandardPopup, IProgress<string> {
        private string _text;
        private string _description;

        public BusyPopup() {
        }

        public void Report(string value) {
            Text = value;
        }

        public string Text {
            get {
                return _text;
            }
            set {
                this.SetProperty(ref _text, value);
            }
        }

        public string Description {
            get {
                return _description;
            }
            set {
                this.SetProperty(ref _description, value);

                // HasDescription has a private setter and no notification of its own, so it is
                // raised here by name; null and empty both count as no description.
                HasDescription = string.IsNullOrEmpty(value) == false;
                OnPropertyChanged("HasDescription");
            }
        }

        public bool HasDescription { get; private set; }
    }
}
