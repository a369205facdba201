using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Feedback popup (LeaveFeedbackPopup): kind of feedback, the text, the disclaimer.
    /// </summary>
    public partial class LeaveFeedbackView : UserControl
    {
        public LeaveFeedbackView()
        {
            InitializeComponent();
        }
    }
}
