/*
 * Multi-binding converter that returns a boolean telling whether a compatibility-override warning
 * applies to a release, with values[0] as an IRelease and values[1] as an IFamily. It builds the
 * same message as CompatibilityOverrideMessageTextConverter, using EnvironmentFilter for the
 * environment names. It then reports only whether that message is non-empty.
 */
using Cyletec.Mugen.Extensions;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.converters
{
    public class CompatibilityOverrideMessageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2)
                return false;

            var release = values[0] as IRelease;
            var family = values[1] as IFamily;

            if (family == null || release == null)
                return false;

            var text = string.Empty;

            // Only a tool override warns, and only for a release other than the family's installed
            // one, so the installed release never shows the message.
            if (release.CompatibilityOverrideReason == OverrideReason.Tool && family.ReleaseInstalled != release)
            {
                var envNames = EnvironmentFilter.GetEnvironmentsWhereUpgradeWillFail(release).Select(env => env.Name).Distinct();
                if (envNames.Any())
                {
                    text = string.Format(Localization.InstallerViewModel_IncompatibleVersionInstalledInOtherEnvs, string.Join(Environment.NewLine, envNames));
                }
            }
            // True only when at least one environment matched and the formatted text is non-empty.
            return !string.IsNullOrEmpty(text);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
