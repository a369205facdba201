/*
 * Draws a half-transparent watermark over a control by hosting it in one ContentPresenter, the
 * adorner's only visual child. The constructor offsets the presenter by the control's margin plus
 * padding and centers it for item controls other than ComboBox. It also binds the adorner's
 * Visibility to the control's IsVisible. Measure and arrange size the presenter to the control's
 * rendered size, so the watermark covers the control's area. The adorned element must be a
 * Control, since the Control property casts it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Cyletec.NDI.UI.Behaviors
{
    internal class WatermarkAdorner : Adorner
    {
        private readonly ContentPresenter contentPresenter;

        public WatermarkAdorner(UIElement adornedElement, object watermark)
            : base(adornedElement)
        {
            // Lets mouse input pass through the watermark to the control beneath it.
            IsHitTestVisible = false;

            this.contentPresenter = new ContentPresenter();
            this.contentPresenter.Content = watermark;
            this.contentPresenter.Opacity = 0.5;
            // Example: a left margin of 2 and left padding of 4 put the watermark 6 units in from
            // the left edge.
            this.contentPresenter.Margin = new Thickness(Control.Margin.Left + Control.Padding.Left, Control.Margin.Top + Control.Padding.Top, 0, 0);

            if (this.Control is ItemsControl && !(this.Control is ComboBox))
            {
                this.contentPresenter.VerticalAlignment = VerticalAlignment.Center;
                this.contentPresenter.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // Hide the control adorner when the adorned element is hidden
            var binding = new System.Windows.Data.Binding("IsVisible");
            binding.Source = adornedElement;
            binding.Converter = new BooleanToVisibilityConverter();
            this.SetBinding(VisibilityProperty, binding);

            // If we don't have a DataContext, copy the adorned control's
            var frameworkElement = watermark as FrameworkElement;
            // Only a FrameworkElement watermark with no DataContext of its own inherits the
            // control's; a plain object or an element that already has one is left as is.
            if (frameworkElement != null && frameworkElement.DataContext == null)
                frameworkElement.DataContext = this.Control.DataContext;
        }

        /// <summary>
        /// Must agree with GetVisualChild, which returns the presenter for any index.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        private Control Control
        {
            get
            {
                return (Control)AdornedElement;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.contentPresenter;
        }

        /// <summary>
        /// Uses the control's rendered size rather than the constraint, so the adorner claims
        /// exactly the control's current size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            this.contentPresenter.Measure(Control.RenderSize);
            return Control.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
