/*
 * Hosts the application settings view; its constructor only loads the layout defined in XAML.
 */
namespace Cyletec.Dordelix
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ApplicationSettingsControl.xaml
    /// </summary>
    public partial class ApplicationSettingsControl : UserControl
    {
        public ApplicationSettingsControl()
        {
            this.InitializeComponent();
        }
    }
}
