/*
 * Drives a critical-error dialog built on the wizard dialog base's three buttons. The constructor
 * hides all three buttons, and SetupDialog must then be called with the containing view to set the
 * title and message and to choose which buttons show. Each button's command calls the view's
 * ViewClose, so clicking any visible button closes the dialog. Refresh re-raises the text
 * notifications and queues a re-query of command states on the UI thread. A lazily created command
 * copies the message to the clipboard.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Cyletec.Mugen
{
    public class CriticalErrorViewModel : WizardDialogViewModelBase
    {
        private string _dialogMessage = string.Empty;
        private string _dialogTitle = string.Empty;
        private RelayCommand _copyMsgBoxToClipboardCommand = null;

        public IView TheContainingView{ get; private set; }

        public CriticalErrorViewModel()
        {
            Button0Text = Localization.InstallerViewModel_Cancel;
            Button1Text = Localization.InstallerViewModel_Previous;
            Button2Text = Localization.InstallerViewModel_Next;
            Button0Visibility = Visibility.Hidden;
            Button1Visibility = Visibility.Hidden;
            Button2Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// With the defaults, only button 2 shows, labelled OK and made default. With bShowOK false
        /// and bShowYesNo true, button 2 is hidden, buttons 0 and 1 read Yes and No, and button 0
        /// is the default.
        /// </summary>
        public void SetupDialog(IView TheContainingView, string title, string message , bool bShowOK = true, bool bShowYesNo = false)
        {
            // The parameter shadows the property, so this. is needed to store it.
            this.TheContainingView = TheContainingView;
            DialogMessage = message;
            DialogTitle = title;
            if (bShowOK)
            {
                Button2Visibility = Visibility.Visible;
                Button2Text = Localization.InstallerViewModel_OK;
                Button2Default = true;
            }
            else
            {
                Button2Visibility = Visibility.Hidden;
                Button0Default = true;
            }


            if (bShowYesNo)
            {
                Button0Visibility = Visibility.Visible;
                Button1Visibility = Visibility.Visible;
                Button0Text = Localization.InstallerViewModel_YES;
                Button0Default = true;
                Button1Text = Localization.InstallerViewModel_NO;

            }
            else
            {
                Button0Visibility = Visibility.Hidden;
                Button1Visibility = Visibility.Hidden;
                Button2Default = true;
            }

            // Commands are bound to the view passed in, so a non-null view is required here.
            Button0Command = new RelayCommand(TheContainingView.ViewClose);
            Button1Command = new RelayCommand(TheContainingView.ViewClose);
            Button2Command = new RelayCommand(TheContainingView.ViewClose);
        }
        
        public string DialogMessage
        {
            get
            {
                return _dialogMessage;
            }
            set
            {
                _dialogMessage = value;
                OnPropertyChanged("DialogMessage");
            }
        }
        
        public string DialogTitle
        {
            get
            {
                return _dialogTitle;
            }
            set
            {
                _dialogTitle = value;
                OnPropertyChanged("DialogTitle");
            }
        }
        
        /// <summary>
        /// Always true, so the copy option is never hidden by this property.
        /// </summary>
        public bool CopyToClipboardVisible
        {
            get { return true; }
        }

        public void Refresh()
        {
            // Skipped when there is no running WPF application; the notifications below are still
            // raised.
            if (Application.Current != null)
            {
                // Queued at DataBind priority on the UI thread, so commands re-evaluate CanExecute
                // after pending bindings rather than at once.
                Application.Current.Dispatcher.InvokeAsync(new Action(() => { CommandManager.InvalidateRequerySuggested(); }),
                    DispatcherPriority.DataBind);
            }

            OnPropertyChanged("CopyToClipboardVisible");
            OnPropertyChanged("DialogTitle");
            OnPropertyChanged("DialogMessage");
        }
        
        public RelayCommand CopyMsgBoxToClipboardCommand
        {
            get
            {
                // Created on first access and the same instance is returned afterwards. The lambda
                // reads DialogMessage when it runs, not when it is created.
                if (null == _copyMsgBoxToClipboardCommand)
                {
                    _copyMsgBoxToClipboardCommand = new RelayCommand(() => { CopyToClipboard(DialogMessage); });
                }

                return _copyMsgBoxToClipboardCommand;
            }
        }

        private void CopyToClipboard(string text)
        {
            // Null, empty or whitespace-only messages leave the clipboard untouched.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            Clipboard.SetText(text);
        }
    }
}
