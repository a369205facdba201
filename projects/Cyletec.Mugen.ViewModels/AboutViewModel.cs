using Infralution.Localization.Wpf;
using Cyletec.NDI.UI.Dialogs;
using System;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    public class AboutViewModel : OKPopup
    {
        private ICommand _leaveFeedbackCommand;
        private ICommand _diagnosticsCommand;
        private readonly IRecorder _recorder;
        private readonly IViewModelFactory _viewModelFactory;

        /// <summary>
        /// Passes the localized close label to the base popup.
        /// </summary>
        public AboutViewModel(IRecorder recorder, IViewModelFactory viewModelFactory)
            : base(Localization.Dialog_Close)
        {
            _recorder = recorder;
            _viewModelFactory = viewModelFactory;
        }

        /// <summary>
        /// Title to be displayed at the top of the about screen
        /// </summary>
        public string AppTitle { get { return Localization.About_Title; } }

        /// <summary>
        /// Application version to be displayed at the top of the about screen
        /// </summary>
        public string Version { get { return Utils.AppVersion.ToString(); } }

        /// <summary>
        /// Copyright to be displayed at the bottom of the about screen
        /// </summary>
        public string Copyright
        {
            get
            {
                int year = DateTime.Now.Year;
                // Clamps the year so it never falls below 2014; a clock reading 2012 still gives
                // 2014, while 2025 is used as is.
                if (year < 2014)
                {
                    year = 2014;
                }
                return String.Format(Localization.About_Copyright, year);
            }
        }

        public ICommand LeaveFeedbackCommand
        {
            get
            {
                // The command is built on first access and cached, so repeated binding reads
                // return the same instance.
                if (_leaveFeedbackCommand == null)
                {
                    _leaveFeedbackCommand = new RelayCommand(LeaveFeedback);
                }
                return _leaveFeedbackCommand;
            }
        }

        /// <summary>
        /// Bring up the leave feedback screen
        /// </summary>
        public void LeaveFeedback()
        {
            // Feedback is refused with an error popup when client settings are absent or their TK
            // is Guid.Empty; the factory is not called in that case.
            if (Telemetry.ClientSettings == null || Telemetry.ClientSettings.TK == Guid.Empty)
            {
                PopupManager.ShowError(Localization.InstallerViewModel_CantSendFeedback);
                return;
            }

            // Failures from creating or showing the popup are shown as an error rather than thrown
            // back to the command's invoker.
            try
            {
                PopupManager.Show(_viewModelFactory.GetPopup<LeaveFeedbackPopup>());
            }
            catch (Exception e)
            {
                PopupManager.ShowError(e);
            }
        }

        public ICommand DiagnosticsCommand
        {
            get
            {
                // Same lazy, cached creation as LeaveFeedbackCommand.
                if (_diagnosticsCommand == null)
                {
                    _diagnosticsCommand = new RelayCommand(OpenDiagnostics);
                }
                return _diagnosticsCommand;

            }

        }

        public void OpenDiagnostics()
        {
            // Unlike LeaveFeedback, there is no settings check here; any exception still becomes
            // an error popup.
            try
            {
                var diagnostics = _viewModelFactory.GetPopup<DiagnosticsViewModel>();
                PopupManager.Show(diagnostics);
            }
            catch (Exception e)
            {
                PopupManager.ShowError(e);
            }
        }
    }
}
