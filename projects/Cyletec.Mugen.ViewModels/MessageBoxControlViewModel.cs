/*
 * View model for a message box dialog with three buttons: Button0 sets Result to Yes, Button1 to
 * No and Button2 to OK, and each then closes the containing view. The constructor labels them
 * Cancel, Previous and Next; setting ShowOk and ShowYesNo afterwards relabels, shows or hides them
 * and turns on a default button. The dialog also lets the user copy the message to the clipboard,
 * and has a send-log command that is enabled only while an error log path is set.
 */
using Cyletec.NDI.UI.Dialogs;
using System.Windows;

namespace Cyletec.Mugen
{
    public class MessageBoxControlViewModel : WizardDialogViewModelBase
    {
        private MessageBoxResult _result;
        private RelayCommand _sendLogCommand;
        private string _errorLogPath = string.Empty;
        private bool _showOk = true;
        private bool _showYesNo = true;
        private string _dialogMessage = string.Empty;
        private string _dialogTitle = string.Empty;
        private bool _copyToClipboardVisible = true;
        private RelayCommand _copyMsgBoxToClipboardCommand;

        /// <summary>
        /// Each button command calls ViewClose on this view, so it has to be set before any button
        /// is pressed.
        /// </summary>
        public MessageBoxControlViewModel(IView TheContainingView)
        {
            DialogView = TheContainingView;
            Button0Text = Localization.InstallerViewModel_Cancel;
            Button1Text = Localization.InstallerViewModel_Previous;
            Button2Text = Localization.InstallerViewModel_Next;
            Button1Visibility = Visibility.Visible;
            Button0Visibility = Visibility.Visible;
            Button2Visibility = Visibility.Visible;
            Button2Command = new RelayCommand((System.Action)(() =>
            {
                Result = MessageBoxResult.OK;
                DialogView.ViewClose();
            }));
            Button1Command = new RelayCommand((System.Action)(() =>
            {
                Result = MessageBoxResult.No;
                DialogView.ViewClose();
            }));
            Button0Command = new RelayCommand((System.Action)(() =>
            {
                Result = MessageBoxResult.Yes;
                DialogView.ViewClose();
            }));
        }

        public override string ViewTypeName
        {
            get
            {
                return "Cyletec.Mugen.UI.Common.Controls.MessageBoxControl";
            }
        }

        public bool SendLogVisible
        {
            get { return !string.IsNullOrEmpty(_errorLogPath); }
        }

        public string ErrorLogPath
        {
            get { return _errorLogPath; }
            set
            {
                if (_errorLogPath == value)
                {
                    return;
                }

                // Both notifications are needed because SendLogVisible derives from the path. An
                // unchanged value returns early and raises nothing.
                _errorLogPath = value;
                OnPropertyChanged("ErrorLogPath");
                OnPropertyChanged("SendLogVisible");

            }
        }
        public MessageBoxResult Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
                OnPropertyChanged("Result");
            }
        }

        public bool ShowOk
        {
            get { return _showOk; }
            set 
            {
                _showOk = value;

                // Each setter turns on one default flag and leaves the other flags as they are. If
                // both ShowOk and ShowYesNo are set true, the one set last decides which default
                // flag was turned on most recently.
                if (_showOk)
                {
                    Button2Visibility = Visibility.Visible;
                    Button2Text = Localization.InstallerViewModel_OK;
                    Button2Default = true;
                }
                else
                {
                    // Hidden rather than Collapsed, so the button keeps its layout slot.
                    Button2Visibility = Visibility.Hidden;
                    Button0Default = true;
                }
            }
        }
        public bool ShowYesNo
        {
            get { return _showYesNo; }
            set
            {
                _showYesNo = value;

                // Showing Yes/No makes Button0, labelled Yes, the default; hiding them moves the
                // default to Button2.
                if (_showYesNo)
                {
                    Button0Visibility = Visibility.Visible;
                    Button1Visibility = Visibility.Visible;
                    Button0Text = Localization.InstallerViewModel_YES;
                    Button1Text = Localization.InstallerViewModel_NO;
                    Button0Default = true;
                }
                else
                {
                    Button0Visibility = Visibility.Hidden;
                    Button1Visibility = Visibility.Hidden;
                    Button2Default = true;
                }

                OnPropertyChanged("ShowYesNo");
            }
        }

        public string DialogMessage
        {
            get { return _dialogMessage; }
            set
            {
                _dialogMessage = value;
                OnPropertyChanged("DialogMessage");
            }
        }

        public string DialogTitle
        {
            get { return _dialogTitle; }
            set
            {
                _dialogTitle = value;
                OnPropertyChanged("DialogTitle");
            }
        }

        public bool CopyToClipboardVisible
        {
            get { return _copyToClipboardVisible; }
            set
            {
                _copyToClipboardVisible = value;
                OnPropertyChanged("CopyToClipboardVisible");
            }
        }

        /// <summary>
        /// CanExecute follows SendLogVisible, so the command is disabled while no error log path is
        /// set.
        /// </summary>
        public RelayCommand SendLogCommand => _sendLogCommand ?? (_sendLogCommand = new RelayCommand((System.Action)(() => SendLogToCyletec()), (System.Func<bool>)(() => SendLogVisible)));

        public void SendLogToCyletec()
        {
        }

        public RelayCommand CopyMsgBoxToClipboardCommand
        {
            // The message is read when the command runs, not when it is created, so later changes
            // to DialogMessage are copied.
            get { return _copyMsgBoxToClipboardCommand ?? (_copyMsgBoxToClipboardCommand = new RelayCommand((System.Action)(() => CopyToClipboard(DialogMessage)))); }
        }

        private void CopyToClipboard(string text)
        {
            // A null or empty message is skipped and the clipboard is left unchanged.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            Clipboard.SetText(text);
        }
    }
}
