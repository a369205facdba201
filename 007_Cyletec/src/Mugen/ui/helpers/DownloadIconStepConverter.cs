using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.helpers
{
    /// <summary>
    /// Shows the download icon only for RPI_Download; null or any other value hides it.
    /// </summary>
    [ValueConversion(typeof(ReleaseProgressIndicator), typeof(Visibility))]
    public class DownloadIconStepConverter : IValueConverter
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
                case ReleaseProgressIndicator.RPI_Download:
                    ret = Visibility.Visible;
                    break;
                default:
                    ret = Visibility.Hidden;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Visible maps back to RPI_Download; any other visibility maps to RPI_None.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility param = (Visibility)value;
            ReleaseProgressIndicator ret = ReleaseProgressIndicator.RPI_None;
            if (param == Visibility.Visible)
            {
                ret = ReleaseProgressIndicator.RPI_Download;
            }
            else
            {
                ret = ReleaseProgressIndicator.RPI_None;
            }

            return ret;
        }
    }
}
