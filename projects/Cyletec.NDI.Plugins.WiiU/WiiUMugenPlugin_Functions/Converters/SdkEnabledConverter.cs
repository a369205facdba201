/*
 * WPF multi-value converter that yields false only when the first bound value is a
 * PossibleHardwareConfiguration whose GroupName is exactly "SDK" and the second is the bool false.
 * Every other combination yields true, and conversion back throws NotSupportedException.
 */
using System;
using Cyletec.Mugen;
using static System.Windows.Data.Binding;

namespace Cyletec.Mugen.WiiUMugenPlugin_Functions.Converters
{
    public class SdkEnabledConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PossibleHardwareConfiguration phc = values[0] as PossibleHardwareConfiguration;
            bool? issdk = values[1] as bool?;

            // A value of the wrong type makes the as-casts give null, so it falls here and yields
            // true. Values not yet known therefore do not disable anything.
            if (phc == null || !issdk.HasValue)
            {
                return true;
            }

            // Example: GroupName "SDK" with false returns false, while GroupName "SDK" with true,
            // or any other group with false, returns true.
            if ((phc.GroupName != "SDK") || (issdk == true))
            {
                return true;
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
