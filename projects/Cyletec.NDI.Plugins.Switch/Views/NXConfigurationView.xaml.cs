using System.Windows.Controls;

namespace Cyletec.NDI.Plugins.NX.Views;

/// <summary>
///     Interaction logic for NXConfigurationView.xaml.
/// </summary>
public partial class NXConfigurationView : UserControl
{
    public NXConfigurationView()
    {
        // Builds the element tree from the XAML and sets the _roundedBorder field.
        InitializeComponent();
    }
}
