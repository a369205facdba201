using System.Windows.Controls;

namespace Cyletec.Mugen.UI.Common.Controls
{
    /// <summary>
    /// Message dialog of the wizard (MessageBoxControlViewModel) shown in a DialogShell.
    /// </summary>
    public partial class MessageBoxControl : UserControl
    {
        public MessageBoxControl()
        {
            InitializeComponent();
        }
    }
}
