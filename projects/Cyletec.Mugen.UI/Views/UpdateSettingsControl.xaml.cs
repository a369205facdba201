using System.Windows.Controls;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Component updates page of the settings (UpdateSettingsViewModel).
    /// </summary>
    public partial class UpdateSettingsControl : UserControl
    {
        public UpdateSettingsControl()
        {
            InitializeComponent();
        }
    }
}
