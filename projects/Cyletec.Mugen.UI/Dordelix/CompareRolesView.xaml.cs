namespace Cyletec.Dordelix
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CompareRolesView.xaml
    /// </summary>
    public partial class CompareRolesView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; all behavior comes from markup and bindings.
        /// </summary>
        public CompareRolesView()
        {
            this.InitializeComponent();
        }
    }
}
