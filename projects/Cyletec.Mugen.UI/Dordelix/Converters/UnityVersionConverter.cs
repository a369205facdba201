/*
 * Builds a version label for WPF multi-bindings from an environment info and a release. Releases
 * whose family fails IsUnityToolset, and environments without a CyletecSDK release that has
 * locales, get the release's DisplayVersion. Otherwise the label is Version plus the SDK's first
 * locale's two-letter language code. Only one-way conversion is supported.
 */
using Cyletec.Mugen;
using Cyletec.Mugen.Extensions;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Cyletec.Dordelix.Converters
{
    public class UnityVersionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Exactly two bound values are expected; any other count yields null.
            if (values == null || values.Length != 2)
            {
                return null;
            }

            // Both casts use as, so a value of the wrong type gives null instead of throwing.
            var environmentInfo = values[0] as IEnvironmentInfo;
            var family = values[1] as IRelease;
            if (environmentInfo == null || family == null)
            {
                return null;
            }

            if (!family.Family.IsUnityToolset())
            {
                return family.DisplayVersion;
            }

            // Matching is by family name, and the first installed match wins.
            var sdk = environmentInfo.InstalledReleases.FirstOrDefault(r => r.Family.Name == "CyletecSDK");
            if (sdk == null || !sdk.Locales.Any())
            {
                return family.DisplayVersion;
            }

            // Example: a version rendering as 2.1 with French as the first locale gives "2.1
            // (fr)".
            var localVersion = $"{family.Version} ({sdk.Locales.First().TwoLetterISOLanguageName})";
            return localVersion;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Any attempt at two-way binding throws here.
            throw new NotImplementedException();
        }
    }
}
