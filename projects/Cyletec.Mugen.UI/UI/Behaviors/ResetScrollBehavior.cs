/*
 * Scrolls a FlowDocumentScrollViewer back to the top whenever the behavior's Document property
 * gets a new value. The property's change callback finds the viewer's inner ScrollViewer and calls
 * ScrollToTop. If the behavior is not yet attached or the viewer's template has not produced the
 * expected children, the callback returns without scrolling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Cyletec.Mugen.UI.Behaviors
{
    /// <summary>
    /// Behavior to automatically scroll to top on Document change.
    /// </summary>
    public class ResetScrollBehavior : Behavior<FlowDocumentScrollViewer>
    {      
        /// <summary>
        /// Corresponding <see cref="FlowDocument"/>
        /// </summary>
        public FlowDocument Document
        {
            get
            {
                return (FlowDocument)this.GetValue(DocumentProperty);
            }
            set
            {
                this.SetValue(DocumentProperty, value);
            }
        }

        /// <summary>
        /// Dependency property for binding
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
        DependencyProperty.RegisterAttached("Document",
        typeof(FlowDocument),
        typeof(ResetScrollBehavior),
        new PropertyMetadata(null, DocumentChangedCallback));

        #region Helper
        private static void DocumentChangedCallback(DependencyObject dependencyObject,
           DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // The inner ScrollViewer is reached by a fixed path: the viewer's first visual child,
            // then that child's first child as a Decorator, then the Decorator's Child as a
            // ScrollViewer. Any step of a different shape ends the callback silently.
            var flowDocumentScrollViewer = (dependencyObject as ResetScrollBehavior)
                .AssociatedObject;
            if (flowDocumentScrollViewer == null)
                return;
            if (VisualTreeHelper.GetChildrenCount(flowDocumentScrollViewer) == 0)
                return;

            var child1 = VisualTreeHelper.GetChild(flowDocumentScrollViewer, 0);
            if (child1 == null)
                return;

            var child2 = VisualTreeHelper.GetChild(child1, 0) as Decorator;
            if (child2 == null)
                return;

            var scrollViewer = child2.Child as ScrollViewer;
            if (scrollViewer == null)
                return;

            scrollViewer.ScrollToTop();
        }
        #endregion
    }
}
