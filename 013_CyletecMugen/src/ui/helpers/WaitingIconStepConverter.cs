using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Cyletec.Mugen.inst.model;

namespace Cyletec.Mugen.ui.helpers
{
    /// <summary>
    /// A converter that converts a ReleaseProgressIndicator status to a visibility mode
	/// Shows a Waiting icon for the install
    /// </summary>
    [ValueConversion(typeof(ReleaseProgressIndicator), typeof(Visibility))]
	public class WaitingIconStepConverter : IValueConverter
    {
        #region IValueConverter implementation    

		/// <summary>
		/// Convert from a model to a view
		/// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The "as" cast yields null for null or any non-indicator value, which keeps the
            // waiting icon hidden.
            var step = value as ReleaseProgressIndicator?;
            Visibility visibility = Visibility.Hidden;
            if (step.HasValue == false)
            {
                return visibility;
            }

            // Only the queued state shows the waiting icon; uninstallQueued does not, since that
            // state shows the uninstall icon.
            if (step.Value==ReleaseProgressIndicator.queued)
            {
                visibility = Visibility.Visible;
            }
            else
            {
                visibility = Visibility.Hidden;
            }
            return visibility;
        }


		/// <summary>
		/// Convert from a view to a model
		/// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This mode is for Convert only.
            Visibility visibility = (Visibility)value;

            // Anything but Visible, including Collapsed, maps back to notReleased, so a round trip
            // loses every state except queued.
            ReleaseProgressIndicator indicator = ReleaseProgressIndicator.notReleased;
            if (visibility == Visibility.Visible)
            {
                indicator = ReleaseProgressIndicator.queued;
            }
            else
            {
                indicator = ReleaseProgressIndicator.notReleased;
            }
            return indicator;
        }
        #endregion
    }
}
