/*
 * Looks up a resource in the assigned ResourceDictionary, using the bound value's string form as
 * the key, so an enum value State.Ready looks for the key "Ready". It returns null when no
 * dictionary or value is set, and the reverse direction is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.helpers
{
    [ValueConversion(typeof(object), typeof(object))]
    public class KeyInResourceDictionaryConverter : IValueConverter
    {
        public ResourceDictionary ResourceDictionary { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ResourceDictionary == null || value == null)
                return null;

            return ResourceDictionary[value.ToString()];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
