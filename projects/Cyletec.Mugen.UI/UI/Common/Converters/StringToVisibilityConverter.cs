/*
 * Shows an element only when the bound string is non-empty, or only when it is empty if
 * InvertResult is set.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyletec.Mugen.UI.Common.Converters
{
    [ValueConversion(typeof(string), typeof(Visibility))]
    public class StringToVisibilityConverter : IValueConverter
    {
        public bool InvertResult { get; set; }
        public StringToVisibilityConverter()
        {
            InvertResult = false;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value becomes null here and counts as empty; for example, a bound
            // number gives Collapsed without inversion.
            var _Value = value as string;
            if (!InvertResult)
            {
                return string.IsNullOrEmpty(_Value) ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                return string.IsNullOrEmpty(_Value) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
