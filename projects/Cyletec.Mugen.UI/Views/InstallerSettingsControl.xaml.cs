using System.Windows.Controls;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Installer page of the settings (InstallerSettingsViewModel): the cache folder and whether downloads stay in it.
    /// </summary>
    public partial class InstallerSettingsControl : UserControl
    {
        public InstallerSettingsControl()
        {
            InitializeComponent();
        }
    }
}
