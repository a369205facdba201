using System;
using System.Linq;
using System.Windows.Input;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    ///  This is a view model which represents the status reporting
    /// </summary>
    public abstract class ProgressControlViewModel :
        WizardControlViewModelBase
    {
        /// <summary>
        /// Sets the default button texts, visibilities and icon
        /// </summary>
        public ProgressControlViewModel()
        {
            // The constructor sets the button texts again after the field initialisers, so a
            // subclass constructor that runs later can still override them.
            Button0Text = Localization.InstallerViewModel_Cancel;
            Button1Text = Localization.InstallerViewModel_Previous;
            Button2Text = Localization.InstallerViewModel_Next;
            // All three buttons start hidden; a step has to show the ones it needs.
            Button0Visibility = System.Windows.Visibility.Hidden;
            Button1Visibility = System.Windows.Visibility.Hidden;
            Button2Visibility = System.Windows.Visibility.Hidden;
            // This goes through the setter, so ProgressControlIcon starts as the enum name
            // "CheckCircle".
            ProgressControlIconSelection = IconSelection.CheckCircle;
        }

        #region Members

        /// <summary>
        /// Cancelled and Completed both call InvalidateRequerySuggested, so commands whose
        /// CanExecute reads them are re-queried at once instead of waiting for the next input
        /// event.
        /// </summary>
        private bool _cancelled;

        /// <summary>
        /// Whether the current operation has been cancelled
        /// </summary>
        public virtual bool Cancelled
        {
            get { return _cancelled; }
            set
            {
                // This raises the event even when the value is unchanged, so every assignment
                // re-queries commands.
                _cancelled = value;
                CommandManager.InvalidateRequerySuggested();
                OnPropertyChanged("Cancelled");
            }
        }

        /// <summary>
        /// This starts as true, so before any operation begins the control is treated as finished.
        /// </summary>
        private bool _completed = true;
        /// <summary>
        ///  This flag nofitifies that the current operation has completed
        /// </summary>
        public bool Completed
        {
            get { return _completed; }
            set
            {
                _completed = value;
                CommandManager.InvalidateRequerySuggested();
                OnPropertyChanged("Completed");
            }
        }

        private string _progressControlHeader = string.Empty;
        /// <summary>
        /// The progress control header with which to use
        /// </summary>
        public string ProgressControlHeader
        {
            get { return _progressControlHeader; }
            set
            {
                SetProperty(ref _progressControlHeader, value);
            }
        }

        private string _progressConrolDescrption = string.Empty;
        /// <summary>
        /// The progress control description with which to use
        /// </summary>
        public string ProgressControlDescription
        {
            get { return _progressConrolDescrption; }
            set
            {
                SetProperty(ref _progressConrolDescrption, value);
            }
        }

        private readonly IconSelection _progressControlIconSelection = IconSelection.CheckCircle;
        /// <summary>
        /// A <see cref="IconSelection"/> that is used to configure the <see cref="ProgressControlIcon"/>
        /// This <see cref="IconSelection"/> relates to the Icons found in warning_icon_set.xaml
        /// Icons available:
        /// CheckCircle
        /// InfoCircle
        /// ArrowCircleDown
        /// ArrowCircleUp
        /// ClockOutline
        /// </summary>
        public IconSelection ProgressControlIconSelection
        {
            get { return _progressControlIconSelection; }
            // The setter stores only the enum name as a string in ProgressControlIcon, which the
            // view uses as the icon key.
            set
            {
                ProgressControlIcon = value.ToString();
            }
        }

        private string _progressControlIcon = string.Empty;
        /// <summary>
        /// The icon which represetns the current download/progress control options data
        /// Icons are taken from warning_icon_set.xaml
        /// Default Icon:
        /// CheckCircle
        /// </summary>
        public string ProgressControlIcon
        {
            get { return _progressControlIcon; }
            set
            {
                SetProperty(ref _progressControlIcon, value);
            }
        }

        private bool _progressControlBarVisible;
        /// <summary>
        /// The visiblity of the progress bar
        /// </summary>
        public bool ProgressControlBarVisible
        {
            get
            {
                return _progressControlBarVisible;
            }
            set
            {
                // Assigning the same value raises no change notification.
                if (value != _progressControlBarVisible)
                {
                    _progressControlBarVisible = value;
                    OnPropertyChanged("ProgressControlBarVisible");
                }
            }
        }

        private long _progressControlBarValue;
        /// <summary>
        /// The Progress Value of the Progress bar
        /// </summary>
        public long ProgressControlBarValue
        {
            get
            {
                return _progressControlBarValue;
            }
            set
            {
                // This is a long, so the binding sees values past Int32 without truncation; it is
                // not clamped to any range.
                if (value != _progressControlBarValue)
                {
                    _progressControlBarValue = value;
                    OnPropertyChanged("ProgressControlBarValue");
                }
            }
        }

        private string _button0Text = Localization.InstallerViewModel_Cancel;
        /// <summary>
        /// The text of Info1 button, ["Cancel"]
        /// </summary>
        public string Button0Text
        {
            get { return _button0Text; }
            set
            {
                _button0Text = value;
                OnPropertyChanged("Button0Text");
            }
        }

        private string _button1Text = Localization.InstallerViewModel_Previous;
        /// <summary>
        /// The text of Info2 button, ["Previous"]
        /// </summary>
        public string Button1Text
        {
            get { return _button1Text; }
            set
            {
                _button1Text = value;
                OnPropertyChanged("Button1Text");
            }
        }

        private string _button2Text = Localization.InstallerViewModel_Next;
        /// <summary>
        /// The text of Verdict button, ["Next"]
        /// </summary>
        public string Button2Text
        {
            get { return _button2Text; }
            set
            {
                _button2Text = value;
                OnPropertyChanged("Button2Text");
            }
        }

        private System.Windows.Visibility _button0visibility = System.Windows.Visibility.Hidden;
        /// <summary>
        /// The visibility of Info1 button, default is Hidden.
        /// </summary>
        public System.Windows.Visibility Button0Visibility
        {
            get { return _button0visibility; }
            set
            {
                // Visibility is an enum; this comparison suppresses redundant change
                // notifications.
                if (!_button0visibility.Equals(value))
                {
                    _button0visibility = value;
                    OnPropertyChanged("Button0Visibility");
                }
            }
        }

        private System.Windows.Visibility _button1visibility = System.Windows.Visibility.Hidden;
        /// <summary>
        /// The visibility of Info2 button, default is Hidden.
        /// </summary>
        public System.Windows.Visibility Button1Visibility
        {
            get { return _button1visibility; }
            set
            {
                if (!_button1visibility.Equals(value))
                {
                    _button1visibility = value;
                    OnPropertyChanged("Button1Visibility");
                }
            }
        }

        private System.Windows.Visibility _button2visibility = System.Windows.Visibility.Hidden;
        /// <summary>
        /// The visibility of Verdict button, default is Hidden.
        /// </summary>
        public System.Windows.Visibility Button2Visibility
        {
            get { return _button2visibility; }
            set
            {
                if (!_button2visibility.Equals(value))
                {
                    _button2visibility = value;
                    OnPropertyChanged("Button2Visibility");
                }
            }
        }


        private ICommand _button0Command;
        /// <summary>
        /// The command of Info1 button, default is cancel command
        /// </summary>
        public ICommand Button0Command
        {
            // The command is created lazily from the base CancelCommand on first read. Setting
            // null makes the next read fall back to the default again.
            get
            {
                if (_button0Command == null)
                    _button0Command = CancelCommand;
                return _button0Command;
            }
            set
            {
                if (!ReferenceEquals(_button0Command, value))
                {
                    _button0Command = value;
                    OnPropertyChanged("Button0Command");
                }
            }
        }

        private ICommand _button1Command;
        /// <summary>
        /// The command of Info2 button, default is previous command
        /// </summary>
        public ICommand Button1Command
        {
            // This defaults to GoPreviousCommand. Assigning null restores that default on the next
            // get.
            get
            {
                if (_button1Command == null)
                    _button1Command = GoPreviousCommand;
                return _button1Command;
            }
            set
            {
                if (!ReferenceEquals(_button1Command, value))
                {
                    _button1Command = value;
                    OnPropertyChanged("Button1Command");
                }
            }
        }

        private ICommand _button2Command;
        /// <summary>
        /// The command of Verdict button, default is next command
        /// </summary>
        public ICommand Button2Command
        {
            // This defaults to GoNextCommand and shares that instance with AcceptCommand unless
            // either one is replaced.
            get
            {
                if (_button2Command == null)
                    _button2Command = GoNextCommand;
                return _button2Command;
            }
            set
            {
                if (!ReferenceEquals(_button2Command, value))
                {
                    _button2Command = value;
                    OnPropertyChanged("Button2Command");
                }
            }
        }


        private ICommand _acceptCommand;
        /// <summary>
        /// The command will be executed when Accept key hit
        /// </summary>
        public ICommand AcceptCommand
        {
            // The Accept key runs the same default as the Next button, so pressing it acts like
            // clicking Next.
            get
            {
                if (_acceptCommand == null)
                    _acceptCommand = GoNextCommand;
                return _acceptCommand;
            }
            set
            {
                if (!ReferenceEquals(_acceptCommand, value))
                {
                    _acceptCommand = value;
                    OnPropertyChanged("AcceptCommand");
                }
            }
        }
        #endregion

        #region nested types
        /// <summary>
        /// These are the situated icons relating to the warnings_icon_set.xaml file
        /// </summary>
        public enum IconSelection
        {
            /// <summary>
            /// This is the informational icon
            /// </summary>
            InfoCircle,
            /// <summary>
            /// This is the check icon
            /// </summary>
            CheckCircle,
            /// <summary>
            /// This is the clock icon
            /// </summary>
            ClockOutline,
            /// <summary>
            /// This is the downoad icon
            /// </summary>
            ArrowCircleDown,
            /// <summary>
            /// This is the update icon
            /// </summary>
            ArrowCircleUp,
            /// <summary>
            /// This is the bolt icon
            /// </summary>
            Bolt,
            /// <summary>
            /// This is the warning icon
            /// </summary>
            Warning,
            // Names other files use for the same icons.
            Success = CheckCircle,
            Failure = Warning,
            Busy = ClockOutline
        }
        #endregion

    }
}
