/*
 * A WPF binding converter that shows the completed-step icon only when the bound release progress
 * is Complete. Every other value hides it, including null and values of other types.
 */
namespace Cyletec.Mugen.ui.helpers
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(ReleaseProgressIndicator), typeof(Visibility))]
    public class CompletedIconStepConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = value as ReleaseProgressIndicator?;
            Visibility visibility = Visibility.Hidden;
            // The 'as' cast to a nullable gives null for null or for any boxed value that is not a
            // ReleaseProgressIndicator, so the icon stays Hidden instead of throwing.
            if (val == null) { return visibility; }
            var stepVal = (ReleaseProgressIndicator)val;

            switch (stepVal)
            {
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
        /// This inverse loses information. Visible maps back to Complete and anything else to
        /// NotStarted, and a value that is not a Visibility fails the cast.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility test = (Visibility)value;
            ReleaseProgressIndicator indicator = ReleaseProgressIndicator.NotStarted;
            if (test == Visibility.Visible) { indicator = ReleaseProgressIndicator.Complete; }
            else { indicator = ReleaseProgressIndicator.NotStarted; }
            return indicator;
        }
    }
}
