using System;
using System.Collections.Generic;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// The "leave feedback" popup of the About box: a kind of feedback and a text. Sending logs
    /// it as a metric event for the telemetry channel (the telemetry key is checked by the caller).
    /// </summary>
    public class LeaveFeedbackPopup : OKCancelPopup
    {
        private string _feedback;
        private string _feedbackType = Localization.FeedbackTypes_ReportAProblem;

        public LeaveFeedbackPopup()
        {
            Title = Localization.Titles_LeaveFeedback;
        }

        public IEnumerable<string> FeedbackTypes { get; } = new[]
        {
            Localization.FeedbackTypes_ReportAProblem,
            Localization.FeedbackTypes_ProvideASuggestion,
            Localization.FeedbackTypes_Other,
        };

        public string FeedbackType
        {
            get => _feedbackType;
            set => SetProperty(ref _feedbackType, value);
        }

        public string Feedback
        {
            get => _feedback;
            set
            {
                SetProperty(ref _feedback, value);
                RelayCommand.RefreshCanExecuteChanged();
            }
        }

        public string Disclaimer => Localization.FeedbackDisclaimer;

        public override bool CanOK() => !string.IsNullOrWhiteSpace(Feedback);

        public override void OK()
        {
            Logger.Instance.Log(Feedback, Guid.NewGuid(), new Dictionary<string, string>
            {
                { "FeedbackType", FeedbackType },
                { "TK", Telemetry.ClientSettings?.TK.ToString() },
            }, ErrorLevel.Metric, true, true);
            base.OK();
        }
    }
}
