using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.helpers
{
    /// <summary>
    /// Shows the waiting icon only for RPI_Waiting; null or any other value hides it.
    /// </summary>
    [ValueConversion(typeof(ReleaseProgressIndicator), typeof(Visibility))]
    public class WaitingIconStepConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ReleaseProgressIndicator? param = value as ReleaseProgressIndicator?;
            Visibility ret = Visibility.Hidden;
                
            if (!param.HasValue)
            {
                return ret;
            }

            switch (param)
            {
                case ReleaseProgressIndicator.RPI_Waiting:
                    ret = Visibility.Visible;
                    break;
                default:
                    ret = Visibility.Hidden;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Visible maps back to RPI_Waiting; any other visibility maps to RPI_None.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility param = (Visibility)value;
            ReleaseProgressIndicator ret = ReleaseProgressIndicator.RPI_None;
            if (param == Visibility.Visible)
            {
                ret = ReleaseProgressIndicator.RPI_Waiting;
            }
            else
            {
                ret = ReleaseProgressIndicator.RPI_None;
            }

            return ret;
        }
    }
}
