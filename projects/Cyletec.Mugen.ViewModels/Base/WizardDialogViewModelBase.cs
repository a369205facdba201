using System.Windows;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Base of the dialogs a wizard shows in its window (IView.ShowDialog): up to three buttons with
    /// text, visibility, default flag and command. GUI only: the Visibility members are WPF types, so
    /// the command-line program never creates these (the type still loads for reflection scans).
    /// </summary>
    public abstract class WizardDialogViewModelBase : DialogViewModelBase, IWizardDialogNode
    {
        private string _button0Text = Localization.InstallerViewModel_Cancel;
        private string _button1Text = Localization.InstallerViewModel_Previous;
        private string _button2Text = Localization.InstallerViewModel_Next;
        private Visibility _button0Visibility = Visibility.Hidden;
        private Visibility _button1Visibility = Visibility.Hidden;
        private Visibility _button2Visibility = Visibility.Hidden;
        private bool _button0Default;
        private bool _button1Default;
        private bool _button2Default;
        private ICommand _button0Command;
        private ICommand _button1Command;
        private ICommand _button2Command;
        private bool _fullScreen;

        public bool FullScreen { get => _fullScreen; set => SetProperty(ref _fullScreen, value); }

        public string AppTitle => Localization.About_Title;

        public string Button0Text { get => _button0Text; set => SetProperty(ref _button0Text, value); }
        public string Button1Text { get => _button1Text; set => SetProperty(ref _button1Text, value); }
        public string Button2Text { get => _button2Text; set => SetProperty(ref _button2Text, value); }

        public Visibility Button0Visibility { get => _button0Visibility; set => SetProperty(ref _button0Visibility, value); }
        public Visibility Button1Visibility { get => _button1Visibility; set => SetProperty(ref _button1Visibility, value); }
        public Visibility Button2Visibility { get => _button2Visibility; set => SetProperty(ref _button2Visibility, value); }

        public bool Button0Default { get => _button0Default; set => SetProperty(ref _button0Default, value); }
        public bool Button1Default { get => _button1Default; set => SetProperty(ref _button1Default, value); }
        public bool Button2Default { get => _button2Default; set => SetProperty(ref _button2Default, value); }

        public ICommand Button0Command { get => _button0Command; set => SetProperty(ref _button0Command, value); }
        public ICommand Button1Command { get => _button1Command; set => SetProperty(ref _button1Command, value); }
        public ICommand Button2Command { get => _button2Command; set => SetProperty(ref _button2Command, value); }

        /// <summary>Called before the dialog is shown; true when it can be shown.</summary>
        public virtual bool Initialize()
        {
            return true;
        }

        /// <summary>Called after the dialog has closed.</summary>
        public virtual void Cleanup()
        {
        }

        /// <summary>Back to the Cancel / Previous / Next labels.</summary>
        public virtual void ResetWizardButtonText()
        {
            Button0Text = Localization.InstallerViewModel_Cancel;
            Button1Text = Localization.InstallerViewModel_Previous;
            Button2Text = Localization.InstallerViewModel_Next;
        }
    }
}
