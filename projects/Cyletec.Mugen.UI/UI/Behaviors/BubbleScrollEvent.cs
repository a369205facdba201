using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Cyletec.Mugen.UI.Behaviors
{
    /// <summary>
    /// Behavior on <see cref="UIElement"/> that handles scrolling events
    /// and attempts to raise another event (i.e scroll outer list box).
    /// </summary>
    public class BubbleScrollEvent : Behavior<UIElement>
    {
        /// <summary>Event handler registration and 
        /// other initialization code.</summary>
        protected override void OnAttached()
        {
            // The preview (tunnelling) event reaches this element before an inner ScrollViewer
            // gets the bubbling MouseWheel, so the wheel can be taken from it here.
            base.OnAttached();
            // register preview event (else the inner scrollviewer would do the default 
            this.AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        /// <summary>Cleanup code.</summary>
        protected override void OnDetaching()
        {
            this.AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }

        /// <summary>This is the method that responds to the MouseWheelEvent event.</summary>
        private void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // An event already handled by an outer preview handler is left alone, so the wheel is
            // not raised twice.
            if (e.Handled) return;

            // Marking the preview handled also stops the bubbling MouseWheel from starting, which
            // keeps the inner ScrollViewer from scrolling.
            e.Handled = true;

            //create a wrapping event that ... well, "redirects" the event
            var e2 = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);

            //register this as preview and regular event (mimics built-in behavior)
            e2.RoutedEvent = UIElement.MouseWheelEvent;

            //raise event on current control (which will be, in effect,
            //the ContentControl that had the event handler attached)
            this.AssociatedObject.RaiseEvent(e2);
        }
    }
}
