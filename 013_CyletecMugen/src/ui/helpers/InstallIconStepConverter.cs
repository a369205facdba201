/*
 * A WPF binding converter for the install icon. It shows the icon once installation is queued and
 * keeps it shown after completion, hiding it for every other progress value, for null and for
 * values of other types.
 */
namespace Cyletec.Mugen.ui.helpers
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(ReleaseProgressIndicator), typeof(Visibility))]
    public class InstallIconStepConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The nullable 'as' cast turns null or a value of another type into null, which
            // returns Hidden.
            var val = value as ReleaseProgressIndicator?;
            Visibility visibility = Visibility.Hidden;
            if (val == null) { return visibility; }
            var stepVal = (ReleaseProgressIndicator)val;

            switch (stepVal)
            {
                case ReleaseProgressIndicator.InstallQueued:
                    visibility = Visibility.Visible;
                    break;
                // Complete is also shown, so the icon stays visible after the install finishes
                // rather than disappearing.
                case ReleaseProgressIndicator.Complete:
                    visibility = Visibility.Visible;
                    break;
                default:
                    visibility = Visibility.Hidden;
                    break;
            }
            return visibility;
        }

        /// <summary>
        /// Visible always maps back to InstallQueued, so Complete cannot be recovered from the
        /// visibility, and non-Visible values give NotStarted.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility test = (Visibility)value;
            ReleaseProgressIndicator indicator = ReleaseProgressIndicator.NotStarted;
            if (test == Visibility.Visible) { indicator = ReleaseProgressIndicator.InstallQueued; }
            else { indicator = ReleaseProgressIndicator.NotStarted; }
            return indicator;
        }
    }
}
