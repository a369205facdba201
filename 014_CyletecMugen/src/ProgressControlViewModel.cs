/*
 * Holds the bindable state of a progress screen: a header, a message, an optional progress bar and
 * three buttons, each with its own text, visibility and command. The view binds to these
 * properties. Each setter raises PropertyChanged through the inherited OnPropertyChanged so the
 * view refreshes. All three buttons start hidden with cancel, previous and next captions. Their
 * commands default lazily to the inherited CancelCommand, GoPreviousCommand and GoNextCommand
 * until a caller assigns others. Changing Cancelled or Completed also asks WPF to re-evaluate
 * CanExecute on all commands, so bound buttons update whether they are enabled.
 */
using System.Windows;
using System.Windows.Input;
using Cyletec.NDI.App.Utilities;

namespace Cyletec.Mugen
{
    public class ProgressControlViewModel : ControlWithErrorViewModel
    {
        private bool _cancelled;
        private bool _progressControlBarVisible;
        private uint _progressControlBarValue;
        private ICommand _button0Command;
        private ICommand _button1Command;
        private ICommand _button2Command;

        /// <summary>
        /// Starts as true, so a new instance reads as completed until a caller sets it to false.
        /// </summary>
        private bool _completed = true;
        private string _progressControlHeader = string.Empty;
        private string _progressControlMessage = string.Empty;
        private string _button0Text = Localization.InstallerViewModel_Cancel;
        private string _button1Text = Localization.InstallerViewModel_Previous;
        private string _button2Text = Localization.InstallerViewModel_Next;
        private Visibility _button0visibility = Visibility.Hidden;
        private Visibility _button1visibility = Visibility.Hidden;
        private Visibility _button2visibility = Visibility.Hidden;

        /// <summary>
        /// The constructor assigns the same captions and visibilities as the field initializers,
        /// but through the setters. The text setters therefore raise PropertyChanged, while the
        /// visibility setters return early because the values already match.
        /// </summary>
        public ProgressControlViewModel(IUIApplicationState state) : base(state)
        {
            Button0Text = Localization.InstallerViewModel_Cancel;
            Button1Text = Localization.InstallerViewModel_Previous;
            Button2Text = Localization.InstallerViewModel_Next;
            Button0Visibility = Visibility.Hidden;
            Button1Visibility = Visibility.Hidden;
            Button2Visibility = Visibility.Hidden;
        }

        #region Properties

        /// <summary>
        /// Virtual, so a derived view model can override it. Unlike most setters here it has no
        /// equality check, so assigning the current value still invalidates command state and
        /// raises PropertyChanged.
        /// </summary>
        public virtual bool Cancelled
        {
            get => _cancelled;
            set
            {
                _cancelled = value;
                // Force requery of the value for Enabled
                CommandManager.InvalidateRequerySuggested();
                OnPropertyChanged();
            }
        }

        public bool Completed
        {
            get => _completed;
            set
            {
                // The early return skips both the command requery and the notification when the
                // value is unchanged.
                if (value == _completed) return;
                _completed = value;
                // Force requery of the value for Enabled
                CommandManager.InvalidateRequerySuggested();
                OnPropertyChanged();

            }
        }

        public string ProgressControlHeader
        {
            get => _progressControlHeader;
            set
            {
                if (value == _progressControlHeader) return;
                _progressControlHeader = value;
                OnPropertyChanged();
            }
        }

        public string ProgressControlMessage
        {
            get => _progressControlMessage;
            set
            {
                if (value == _progressControlMessage) return;
                _progressControlMessage = value;
                OnPropertyChanged();
            }
        }

        public bool ProgressControlBarVisible
        {
            get => _progressControlBarVisible;
            set
            {
                if (value == _progressControlBarVisible) return;
                _progressControlBarVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unsigned, so it cannot go below zero. No upper bound is enforced here, so any maximum is
        /// left to the bound view.
        /// </summary>
        public uint ProgressControlBarValue
        {
            get => _progressControlBarValue;
            set
            {
                if (value == _progressControlBarValue) return;
                _progressControlBarValue = value;
                OnPropertyChanged();
            }
        }

        #endregion
        #region Install Buttons

        /// <summary>
        /// The three text setters have no equality check and raise PropertyChanged on every
        /// assignment, even when the string is the same.
        /// </summary>
        public string Button0Text
        {
            get => _button0Text;
            set
            {
                _button0Text = value;
                OnPropertyChanged();
            }
        }

        public string Button1Text
        {
            get => _button1Text;
            set
            {
                _button1Text = value;
                OnPropertyChanged();
            }
        }

        public string Button2Text
        {
            get => _button2Text;
            set
            {
                _button2Text = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Buttons start as Hidden, which in WPF keeps their layout space reserved, unlike
        /// Collapsed.
        /// </summary>
        public Visibility Button0Visibility
        {
            get => _button0visibility;
            set
            {
                if (_button0visibility == value) return;
                _button0visibility = value;
                OnPropertyChanged();
            }
        }

        public Visibility Button1Visibility
        {
            get => _button1visibility;
            set
            {
                if (_button1visibility == value) return;
                _button1visibility = value;
                OnPropertyChanged();
            }
        }

        public Visibility Button2Visibility
        {
            get => _button2visibility;
            set
            {
                if (_button2visibility == value) return;
                _button2visibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// On the first read with no command assigned, the getter caches the inherited
        /// CancelCommand and returns it without raising PropertyChanged. If null is assigned later,
        /// the next read falls back to CancelCommand and caches it again. For example, setting
        /// Button0Command to null and then reading it yields CancelCommand.
        /// </summary>
        public ICommand Button0Command
        {
            get => _button0Command ?? (_button0Command = CancelCommand);
            set
            {
                if (_button0Command == value) return;
                _button0Command = value;
                OnPropertyChanged();

            }
        }

        /// <summary>
        /// Uses the same lazy default and null fallback as Button0Command, but with the inherited
        /// GoPreviousCommand.
        /// </summary>
        public ICommand Button1Command
        {
            get => _button1Command ?? (_button1Command = GoPreviousCommand);
            set
            {
                if (_button1Command == value) return;
                _button1Command = value;
                OnPropertyChanged();

            }
        }

        /// <summary>
        /// Uses the same lazy default and null fallback, with the inherited GoNextCommand. An
        /// assigned command replaces it until null is assigned again.
        /// </summary>
        public ICommand Button2Command
        {
            get => _button2Command ?? (_button2Command = GoNextCommand);
            set
            {
                if (_button2Command == value) return;
                _button2Command = value;
                OnPropertyChanged();

            }
        }
        #endregion

    }
}
