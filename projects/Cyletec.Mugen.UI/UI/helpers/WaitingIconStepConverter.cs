/*
 * Turns a release progress step into the visibility of the waiting-step icon for WPF bindings,
 * with a reverse mapping from a visibility back to a step.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.helpers
{
    /// <summary>
    /// Shows the waiting icon only for Waiting; null or any other value hides it.
    /// </summary>
    [ValueConversion(typeof(ReleaseProgressIndicator), typeof(Visibility))]
    public class WaitingIconStepConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The nullable 'as' gives no value for null or for a boxed value of a different type,
            // so a wrong binding source hides the icon instead of throwing.
            ReleaseProgressIndicator? param = value as ReleaseProgressIndicator?;
            // Hidden rather than Collapsed keeps the icon's layout slot while it is not shown.
            Visibility ret = Visibility.Hidden;
                
            if (!param.HasValue)
            {
                return ret;
            }

            switch (param)
            {
                case ReleaseProgressIndicator.Waiting:
                    ret = Visibility.Visible;
                    break;
                default:
                    ret = Visibility.Hidden;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Visible maps back to Waiting; any other visibility maps to None.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws if the value is null or is not a Visibility.
            Visibility param = (Visibility)value;
            ReleaseProgressIndicator ret = ReleaseProgressIndicator.None;
            if (param == Visibility.Visible)
            {
                ret = ReleaseProgressIndicator.Waiting;
            }
            else
            {
                // Hidden and Collapsed both end here, so Precheck becomes Hidden and then None,
                // and only Waiting survives a round trip.
                ret = ReleaseProgressIndicator.None;
            }

            return ret;
        }
    }
}
