/*
 * Value converter that shows the version of an environment's SDK, using the same choice as
 * SdkConverter: a non-tool-set SDK first, else any SDK, else an empty string.
 */
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.converters
{
    public class SdkVersionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var env = value as IEnvironmentInfo;

            // A null value, or a value that is not an IEnvironmentInfo, gives an empty string.
            if (env == null)
                return string.Empty;

            if (!env.IsValid)
                return string.Empty;

            //Prefer an SDK that is not part of a tool-set.
            var sdk = env.Sdks.FirstOrDefault(r => !r.Family.IsToolSet());
            // Falls back to the first SDK when every one belongs to a tool set.
            if (sdk == null)
                sdk = env.Sdks.FirstOrDefault();

            if (sdk == null)
                return string.Empty;

            return sdk.Version;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
