using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Cyletec.Mugen
{
    /// <summary>
    /// The lowest bank number of a bank list (the menu changer's HDD banks, as the bank list gives them: numbers or
    /// their texts); null for an empty list. Named by the menu changer views (021 MenuChanger*.xaml).
    /// </summary>
    public class MinBankValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var banks = BankNumbers.Of(value);
            return banks.Any() ? (object)banks.Min() : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The highest bank number of a bank list; null for an empty list (see <see cref="MinBankValueConverter"/>).</summary>
    public class MaxBankValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var banks = BankNumbers.Of(value);
            return banks.Any() ? (object)banks.Max() : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal static class BankNumbers
    {
        /// <summary>The numbers of a bank list (or of one bank); entries that are no number are left out.</summary>
        public static int[] Of(object value)
        {
            var items = value is string || !(value is IEnumerable) ? new[] { value } : ((IEnumerable)value).Cast<object>();
            return items.Select(i => int.TryParse(Convert.ToString(i, CultureInfo.InvariantCulture), out int n) ? (int?)n : null)
                .Where(n => n.HasValue).Select(n => n.Value).ToArray();
        }
    }

    /// <summary>
    /// An image from its location (file path or URI), for the DRC pairing symbols (021 MenuChangerDRCPairingControl.xaml);
    /// null when there is no location.
    /// </summary>
    public class StringUriToBitmapConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var location = value as string;
            return string.IsNullOrEmpty(location) ? null : new BitmapImage(new Uri(location, UriKind.RelativeOrAbsolute));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
