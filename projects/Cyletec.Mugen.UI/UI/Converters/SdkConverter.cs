/*
 * Converts an environment into the display name of its SDK for one-way bindings. It picks the
 * first release whose family isn't a tool set and falls back to the first release of any kind.
 * Invalid environments and environments with no releases give an empty string, and ConvertBack
 * isn't supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common;

namespace Cyletec.Mugen.ui.converters
{
    public class SdkConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnvironmentInfo environment = value as IEnvironmentInfo;
            if (value == null)
            {
                return string.Empty;
            }

            if (!environment.IsValid)
            {
                return string.Empty;
            }

            // Example: with Sdks [tool set A, SDK B] this picks B; with [tool set A] alone, the
            // fallback picks A.
            IRelease sdk = environment.Sdks.FirstOrDefault(r => !r.Family.IsToolSet());
            if (sdk == null)
            {
                sdk = environment.Sdks.FirstOrDefault();
            }

            if (sdk == null)
            {
                return string.Empty;
            }

            // First throws if the chosen family has no option in the SDK category.
            return sdk.Family.Options.First(o => o.Category.Id == Constants.Categories.SDK).Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
