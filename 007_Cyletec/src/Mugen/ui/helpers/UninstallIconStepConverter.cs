/*
 * Maps a release progress step to the visibility of the uninstall icon for WPF bindings. The icon
 * shows during RPI_Uninstall, RPI_UninstallValidate and RPI_Failure, and is hidden at any other
 * step or when no step is bound. The reverse direction has only two results, so it cannot restore
 * which of the three visible steps was bound.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.helpers
{
    [ValueConversion(typeof(ReleaseProgressIndicator), typeof(Visibility))]
    public class UninstallIconStepConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast gives null for null or for any value that is not a boxed
            // ReleaseProgressIndicator, and the check below then returns Hidden.
            ReleaseProgressIndicator? param = value as ReleaseProgressIndicator?;
            Visibility ret = Visibility.Hidden;

            if (!param.HasValue)
            {
                return ret;
            }

            switch (param)
            {
                case ReleaseProgressIndicator.RPI_Uninstall:
                case ReleaseProgressIndicator.RPI_UninstallValidate:
                case ReleaseProgressIndicator.RPI_Failure:
                    ret = Visibility.Visible;
                    break;
                default:
                    ret = Visibility.Hidden;
                    break;
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws if the binding passes null or anything other than a Visibility;
            // Hidden and Collapsed both become RPI_None.
            Visibility param = (Visibility)value;
            ReleaseProgressIndicator ret = ReleaseProgressIndicator.RPI_None;
            if (param == Visibility.Visible)
            {
                ret = ReleaseProgressIndicator.RPI_Uninstall;
            }
            else
            {
                ret = ReleaseProgressIndicator.RPI_None;
            }

            return ret;
        }
    }
}
