/*
 * Reports whether a FlowDocumentScrollViewer can still scroll down. It walks the viewer's
 * template: the first visual child, then that child's first child taken as a Decorator, then the
 * decorator's Child taken as a ScrollViewer. If any step is missing, the result is false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Cyletec.Mugen.UI.Converters
{
    public class FlowDocumentCanScrollConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is FlowDocumentScrollViewer viewer))
            {
                return false;
            }

            // Before the template is applied the viewer has no visual children, so the result is
            // false.
            if (VisualTreeHelper.GetChildrenCount(viewer) == 0)
            {
                return false;
            }

            var child = VisualTreeHelper.GetChild(viewer, 0);
            if (child == null)
            {
                return false;
            }

            var decorator = VisualTreeHelper.GetChild(child, 0) as Decorator;
            if (decorator == null)
            {
                return false;
            }

            // The result is true while VerticalOffset differs from ScrollableHeight. For example,
            // an offset of 100 with 300 scrollable gives true, and 0 with 0 (nothing to scroll)
            // gives false.
            var scrollviewer = decorator.Child as ScrollViewer;
            if (scrollviewer == null)
            {
                return false;
            }

            //最大までスクロールしていない場合はTrueを返す
            return scrollviewer.VerticalOffset != scrollviewer.ScrollableHeight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
