/*
 * Binding converter that returns the opposite of a boolean in both directions, so a property can
 * follow the negation of a flag.
 */
using System;
using System.Globalization;
using System.Windows.Data;
namespace Cyletec.Mugen.UI.Common.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class BoolInversionConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value becomes null through the as-cast and yields false rather
            // than throwing.
            var _Value = value as bool?;

            bool _ReturnValue = false;

            if (!_Value.HasValue)
            {
                return _ReturnValue;
            }

            if (_Value.Value == true)
            {
                _ReturnValue = false;
            }

            else
            {
                _ReturnValue = true;
            }
            return _ReturnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike Convert, this direct cast throws when the value is null or not a bool.
            var _Value = (bool)value;
            bool _ReturnValue = false;
            if (_Value == false)
            {
                _ReturnValue = true;
            }

            else
            {
                _ReturnValue = false;
            }
            return _ReturnValue;
        }
    }
}
