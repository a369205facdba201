/*
 * Converts an environment into the version of its SDK release for one-way bindings. It picks that
 * release the same way as SdkConverter: the first non-tool-set release, else the first release.
 * Both converters therefore describe the same release for a given environment. Invalid
 * environments and environments with no releases give an empty string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Cyletec.Mugen.Extensions;

namespace Cyletec.Mugen.ui.converters
{
    public class SdkVersionConverter : IValueConverter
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

            IRelease sdk = environment.Sdks.FirstOrDefault(r => !r.Family.IsToolSet());
            if (sdk == null)
            {
                sdk = environment.Sdks.FirstOrDefault();
            }

            if (sdk == null)
            {
                return string.Empty;
            }

            // The version string is returned as stored, with no formatting.
            return sdk.Version;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
