/*
 * Multi-binding converter that returns an item's vertical offset within a container element,
 * multiplied by a factor. It expects exactly four values, in order: ItemsControl, container, item
 * and a double factor. Any missing or mismatched piece gives 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Cyletec.Mugen.UI.Converters
{
    public class ItemPositionConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length != 4)
                return 0;

            var itemsControl = values[0] as ItemsControl;
            var container = values[1] as FrameworkElement;
            var item = values[2];
            if (itemsControl == null || item == null || container == null)
                return 0;

            // values[3] must be a boxed double; any other type, including another numeric type,
            // makes this cast throw.
            var position = (double)values[3];

            // This is null while no container has been generated for the item, and 0 is returned
            // in that case.
            var itemContainer = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (itemContainer == null)
                return 0;

            // The item container's top-left corner is mapped into the container's coordinates; for
            // example, a Y of 120 with a factor of 0.5 gives 60.
            return itemContainer.TranslatePoint(new Point(0, 0), container).Y * position;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
