/*
 * Multiplies a numeric binding value by the optional parameter and divides it back on the return
 * trip; for example, value 10 with parameter "0.5" gives 5, and ConvertBack of 5 gives 10.
 */
using System;
using System.Globalization;
using System.Windows.Data;
namespace Cyletec.Mugen.UI.Common.Converters
{
	public class ScalarValueConverter : IValueConverter
	{
       
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value and parameter both pass through their string form in the binding culture,
			// so decimal separators must match that culture.
			var _Value = double.Parse(System.Convert.ToString(value, culture), culture);

			if (parameter != null)
			{
				_Value *= double.Parse(System.Convert.ToString(parameter, culture), culture);
			}

			return _Value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var _Value = double.Parse(System.Convert.ToString(value, culture), culture);

			if (parameter != null)
			{
				// This is double division, so a parameter of 0 yields infinity or NaN rather than
				// an exception.
				_Value /= double.Parse(System.Convert.ToString(parameter, culture), culture);
			}

			return _Value;
		}
	}
}
