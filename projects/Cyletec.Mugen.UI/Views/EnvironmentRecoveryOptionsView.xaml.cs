/*
 * Code-behind for a WPF user control whose constructor only loads the layout defined in its XAML;
 * it adds no handlers or state of its own.
 */
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;

namespace Cyletec.Mugen.Views
{
    /// <summary>
    /// Interaction logic for EnvironmentRecoveryOptionsView.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
    public partial class EnvironmentRecoveryOptionsView : UserControl
    {
        /// <summary>
        /// Default constructors
        /// </summary>
        public EnvironmentRecoveryOptionsView()
        {
            // Must run first so that the named elements declared in XAML exist.
            this.InitializeComponent();            
        }
    }
}
