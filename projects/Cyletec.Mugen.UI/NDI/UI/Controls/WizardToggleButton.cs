/*
 * A ToggleButton with header, description and a detail command for its default style, plus
 * highlighting. When IsHighlighted turns true, HeaderForeground is switched to HeaderHighlight;
 * when it turns false, it goes back to a remembered brush. The property-changed callback routes
 * every change, whether from a binding, a style or code, through the CLR setter that does the
 * swap. The remembered brush sits in a static field shared by all instances.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Cyletec.NDI.UI.Controls
{
    public class WizardToggleButton : ToggleButton
    {
        static WizardToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (WizardToggleButton), new FrameworkPropertyMetadata(typeof (WizardToggleButton)));
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof (string), typeof (WizardToggleButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The default brushes are created once in the metadata and shared by every instance that
        /// does not set its own.
        /// </summary>
        public static readonly DependencyProperty HeaderForegroundProperty =
            DependencyProperty.Register("HeaderForeground", typeof (Brush), typeof (WizardToggleButton),
                new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black), FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty HeaderHighlightProperty =
            DependencyProperty.Register("HeaderHighlight", typeof(Brush), typeof(WizardToggleButton),
                new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Red), FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Unlike the other properties, this one has a changed callback, so the brush swap also
        /// happens for values from bindings and styles, which bypass the CLR setter.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
           DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(WizardToggleButton),
               new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender, IsHighlightedPropertyChanged));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof (string), typeof (WizardToggleButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// Only stored, for the template to bind; the button itself never executes it.
        /// </summary>
        public static readonly DependencyProperty DetailCommandProperty =
            DependencyProperty.Register("DetailCommand", typeof (ICommand), typeof (WizardToggleButton), new FrameworkPropertyMetadata(null));


        /// <summary>
        /// Static, so the first instance whose IsHighlighted setter runs decides the un-highlight
        /// brush for all instances. It captures Foreground, not HeaderForeground.
        /// </summary>
        private static Brush _originalHeaderForeground = null;

        public string Header
        {
            get { return (string) GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public Brush HeaderForeground
        {
            get { return (Brush)GetValue(HeaderForegroundProperty); }
            set { SetValue(HeaderForegroundProperty, value); }
        }

        public Brush HeaderHighlight
        {
            get { return (Brush)GetValue(HeaderHighlightProperty); }
            set { SetValue(HeaderHighlightProperty, value); }
        }

        public string Description
        {
            get { return (string) GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public ICommand DetailCommand
        {
            get { return (ICommand)GetValue(DetailCommandProperty); }
            set { SetValue(DetailCommandProperty, value); }
        }

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set
            {
                // From the property-changed callback the value is already set, and setting it
                // again would replace a binding or trigger value with a local one.
                if (IsHighlighted != value)
                    SetValue(IsHighlightedProperty, value);

                // The capture happens lazily, on the first set of any instance, whether the value
                // is true or false.
                if (_originalHeaderForeground == null)
                {
                    _originalHeaderForeground = Foreground;
                }

                // Example: true assigns HeaderHighlight, red by default; false restores the
                // captured Foreground. This writes a local value, which replaces any binding on
                // HeaderForeground.
                HeaderForeground = value ? HeaderHighlight : _originalHeaderForeground;
            }
        }

        /// <summary>
        /// Calls back into the setter. The value is already stored, so the equality check there
        /// skips SetValue and only the brush swap runs. A set made through the CLR property
        /// therefore swaps the brush twice, with the same result.
        /// </summary>
        private static void IsHighlightedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WizardToggleButton)d).IsHighlighted = (bool)e.NewValue;
        }
    }
}
