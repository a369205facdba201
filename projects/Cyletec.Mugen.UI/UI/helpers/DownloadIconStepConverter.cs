/*
 * Turns a release progress step into the visibility of the download-step icon for WPF bindings,
 * and maps a visibility back to a step.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.helpers
{
    /// <summary>
    /// Shows the download icon only for Downloading; null or any other value hides it.
    /// </summary>
    [ValueConversion(typeof(ReleaseProgressIndicator), typeof(Visibility))]
    public class DownloadIconStepConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, or a value that is not a ReleaseProgressIndicator, leaves param empty rather
            // than throwing.
            ReleaseProgressIndicator? param = value as ReleaseProgressIndicator?;
            // Hidden keeps the icon's layout space, so the icon's space stays reserved whether it
            // is shown or not.
            Visibility ret = Visibility.Hidden;

            if (!param.HasValue)
            {
                return ret;
            }

            switch (param)
            {
                case ReleaseProgressIndicator.Downloading:
                    ret = Visibility.Visible;
                    break;
                default:
                    ret = Visibility.Hidden;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Visible maps back to Downloading; any other visibility maps to None.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or on any value that is not a boxed Visibility.
            Visibility param = (Visibility)value;
            ReleaseProgressIndicator ret = ReleaseProgressIndicator.None;
            if (param == Visibility.Visible)
            {
                ret = ReleaseProgressIndicator.Downloading;
            }
            else
            {
                // Collapsed and Hidden both map here, so Waiting becomes Hidden and then None, and
                // only Downloading round-trips.
                ret = ReleaseProgressIndicator.None;
            }

            return ret;
        }
    }
}
