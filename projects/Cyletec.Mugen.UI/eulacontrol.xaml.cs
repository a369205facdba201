/*
 * Code-behind that only loads the control's XAML-defined content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Cyletec.Mugen
{
    public partial class EulaControl : UserControl
    {
        public EulaControl()
        {
            InitializeComponent();
        }
    }
}
