/*
 * A Button with extra display properties for its default style to render: a header, a description,
 * a vector Geometry and a FontAwesome icon. Each is a plain dependency property with no callback;
 * a change invalidates the parent's measure and the button's render. The static constructor points
 * the default style key at WizardButton, so the theme's style for this type replaces the Button
 * style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FontAwesome.WPF;

namespace Cyletec.NDI.UI.Controls
{
    public class WizardButton : Button
    {
        /// <summary>
        /// AffectsParentMeasure lets a longer header resize the containing panel, not just redraw
        /// the button.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof (string), typeof (WizardButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof (string), typeof (WizardButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ImageDataProperty =
            DependencyProperty.Register("ImageData", typeof (Geometry), typeof (WizardButton),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Defaults to FontAwesomeIcon.None, since an enum value cannot be null.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof (FontAwesomeIcon), typeof (WizardButton),
                new FrameworkPropertyMetadata(FontAwesomeIcon.None, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        static WizardButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (WizardButton), new FrameworkPropertyMetadata(typeof (WizardButton)));
        }

        public Geometry ImageData
        {
            get { return (Geometry) GetValue(ImageDataProperty); }
            set { SetValue(ImageDataProperty, value); }
        }

        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon) GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public string Header
        {
            get { return (string) GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string Description
        {
            get { return (string) GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
    }
}
