/*
 * A WPF binding converter that shows the download icon only while the bound release progress is
 * Downloading. Every other value hides it, including null and values of other types.
 */
namespace Cyletec.Mugen.ui.helpers
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(ReleaseProgressIndicator), typeof(Visibility))]
    public class DownloadIconStepConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-ReleaseProgressIndicator value becomes null here and returns Hidden.
            // Hidden, unlike Collapsed, keeps the icon's layout space.
            var val = value as ReleaseProgressIndicator?;
            Visibility visibility = Visibility.Hidden;
            if (val == null) { return visibility; }
            var stepVal = (ReleaseProgressIndicator)val;

            switch (stepVal)
            {
                case ReleaseProgressIndicator.Downloading:
                    visibility = Visibility.Visible;
                    break;
                default:
                    visibility = Visibility.Hidden;
                    break;
            }
            return visibility;
        }

        /// <summary>
        /// This inverse is partial. Visible maps back to Downloading and Hidden or Collapsed to
        /// NotStarted, and a non-Visibility value fails the cast.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility test = (Visibility)value;
            ReleaseProgressIndicator indicator = ReleaseProgressIndicator.NotStarted;
            if (test == Visibility.Visible) { indicator = ReleaseProgressIndicator.Downloading; }
            else { indicator = ReleaseProgressIndicator.NotStarted; }
            return indicator;
        }
    }
}
