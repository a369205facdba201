/*
 * Maps a release progress step to the visibility of the install icon. The icon shows at Precheck
 * and InstallCompleted, and is hidden at every other step or when the bound value is null or not a
 * ReleaseProgressIndicator.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.helpers
{
    [ValueConversion(typeof(ReleaseProgressIndicator), typeof(Visibility))]
    public class InstallIconStepConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a value of another type gives an empty nullable, which takes the early
            // Hidden return.
            ReleaseProgressIndicator? param = value as ReleaseProgressIndicator?;
            Visibility ret = Visibility.Hidden;

            if (!param.HasValue)
            {
                return ret;
            }

            switch (param)
            {
                case ReleaseProgressIndicator.Precheck:
                case ReleaseProgressIndicator.InstallCompleted:
                    ret = Visibility.Visible;
                    break;
                default:
                    ret = Visibility.Hidden;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Visible always maps back to Precheck, never InstallCompleted, so the round trip
        /// is not exact.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws if the binding passes null or a non-Visibility value; Hidden and
            // Collapsed both map to None.
            Visibility param = (Visibility)value;
            ReleaseProgressIndicator ret = ReleaseProgressIndicator.None;
            if (param == Visibility.Visible)
            {
                ret = ReleaseProgressIndicator.Precheck;
            }
            else
            {
                ret = ReleaseProgressIndicator.None;
            }

            return ret;
        }
    }
}
