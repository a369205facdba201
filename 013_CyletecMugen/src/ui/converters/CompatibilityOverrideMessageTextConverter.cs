/*
 * Multi-binding converter that produces the text of the compatibility-override warning for a
 * release, taking the same two bound values as CompatibilityOverrideMessageConverter. Environment
 * names from EnvironmentFilter are de-duplicated, joined with newlines and placed into a localized
 * format string.
 */
using Cyletec.Mugen.Extensions;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.converters
{
    public class CompatibilityOverrideMessageTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Missing or wrong-typed inputs return the boolean false, not a string.
            if (values.Length < 2)
                return false;

            var release = values[0] as IRelease;
            var family = values[1] as IFamily;

            if (family == null || release == null)
                return false;

            var text = string.Empty;

            // Unlike the boolean converter, this does not skip the family's installed release.
            if (release.CompatibilityOverrideReason == OverrideReason.Tool)
            {
                var envNames = EnvironmentFilter.GetEnvironmentsWhereUpgradeWillFail(release).Select(env => env.Name).Distinct();
                if (envNames.Any())
                {
                    text = string.Format(Localization.InstallerViewModel_IncompatibleVersionInstalledInOtherEnvs, string.Join(Environment.NewLine, envNames));
                }
            }
            // Empty string when the reason is not Tool or no environment matched.
            return text;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
