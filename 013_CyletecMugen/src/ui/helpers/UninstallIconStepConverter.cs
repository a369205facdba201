using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Cyletec.Mugen.inst.model;

namespace Cyletec.Mugen.ui.helpers
{
	/// <summary>
	/// A converter that converts a ReleaseProgressIndicator status to a visibility mode
	/// </summary>
	[ValueConversion(typeof(ReleaseProgressIndicator), typeof(Visibility))]
	public class UninstallIconStepConverter : IValueConverter
    {
        #region IValueConverter implementation    

		/// <summary>
		/// Convert from a model to a view
		/// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a ReleaseProgressIndicator, including null or an unset binding,
            // makes step null, so the icon stays hidden.
            var step = value as ReleaseProgressIndicator?;
            Visibility visibility = Visibility.Hidden;
            if (step.HasValue == false)
            {
                return visibility;
            }

            // Only uninstallQueued, released and failed show the uninstall icon; every other
            // state, including any added later, falls to Hidden.
            switch (step.Value)
            {
                case ReleaseProgressIndicator.uninstallQueued:
                case ReleaseProgressIndicator.released:
                case ReleaseProgressIndicator.failed:
					visibility = Visibility.Visible;
                    break;
                default:
                    visibility = Visibility.Hidden;
                    break;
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
            // ConvertBack cannot recover which of the three visible states produced the icon, so
            // Visible always maps to uninstallQueued.
            ReleaseProgressIndicator indicator = ReleaseProgressIndicator.notReleased;
            if (visibility == Visibility.Visible)
            {
                indicator = ReleaseProgressIndicator.uninstallQueued;
            }
            else
            {
                // Hidden and Collapsed both map to notReleased, even though other states also hide
                // the icon.
                indicator = ReleaseProgressIndicator.notReleased;
            }
            return indicator;
        }
        #endregion
    }
}
