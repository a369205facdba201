/*
 * Subclasses WizardToggleButton only so that it looks up its own default style, keyed on
 * DetailsToggleButton.
 */
using System.Windows;

namespace Cyletec.NDI.UI.Controls
{
    public class DetailsToggleButton : WizardToggleButton
    {
        static DetailsToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (DetailsToggleButton),
                new FrameworkPropertyMetadata(typeof (DetailsToggleButton)));
        }
    }
}
