using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Settings popup (SettingsControlViewModel): one tab per module settings page; each page shows through its own data template.
    /// </summary>
    public partial class SettingsControl : UserControl
    {
        public SettingsControl()
        {
            InitializeComponent();
        }
    }
}
