namespace Cyletec.Mugen
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for InstallPackagesControl.xaml
    /// </summary>
    public partial class InstallPackagesControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; no code-behind logic.
        /// </summary>
        public InstallPackagesControl()
        {
            this.InitializeComponent();
        }
    }
}
