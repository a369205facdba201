using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// About popup (AboutViewModel): title, version, copyright, feedback and diagnostics.
    /// </summary>
    public partial class AboutControl : UserControl
    {
        public AboutControl()
        {
            InitializeComponent();
        }
    }
}
