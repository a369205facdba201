/*
 * Maps a boolean to a Visibility, with settable results for true and false that default to Visible
 * and Collapsed. ConvertBack turns only the true-visibility back into true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyletec.Mugen.UI.Common.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class GenericBoolVisibilityConverter : IValueConverter 
    {
        public Visibility VisibilityWhenTrue { get; set; }
        public Visibility VisibilityWhenFalse { get; set; }
        public GenericBoolVisibilityConverter()
        {
            VisibilityWhenTrue = Visibility.Visible;
            VisibilityWhenFalse = Visibility.Collapsed;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var _Value = value as bool?;
            // A null or non-bool value gives Hidden, which differs from both defaults; Hidden
            // still keeps the element's layout space.
            var _Default = Visibility.Hidden;
            if (!_Value.HasValue)
            {
                return _Default;
            }
            if (_Value.Value)
            {
                return VisibilityWhenTrue;
            }
            return VisibilityWhenFalse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var _Value = (Visibility)value;
            // Any other visibility maps back to false, Hidden included. If both properties hold
            // the same value, that value always maps back to true.
            if (_Value == VisibilityWhenTrue) return true;
            return false;
        }
    }
}
