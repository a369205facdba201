/*
 * Binds a boolean to one radio button of a true/false pair. ConverterParameter gives the value
 * this button stands for; the button is checked when the bound value equals it, and checking the
 * button writes that value back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.helpers
{
    [ValueConversion(typeof(bool?), typeof(bool))]
    public class RadioButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must parse as a boolean, with case ignored, or the call throws.
            bool v = bool.Parse(parameter.ToString());

            bool ret = false;
            if (value != null)
            {
                ret = (bool)value == v;
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking writes the opposite value: with parameter "False", checked sends false
            // and unchecked sends true.
            bool v = bool.Parse(parameter.ToString());
            return ((bool)value == v);
        }
    }
}
