/*
 * Tells the view, as a boolean, whether the upgrade-compatibility warning should be shown for a
 * release. It runs the same checks as CompatibilityOverrideMessageTextConverter and reports
 * whether that text would be non-empty. A message exists only when the release's override reason
 * is OR_CompatibilityUpgrade and EnvironmentFilter reports at least one environment where the
 * upgrade fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.converters
{
    public class CompatibilityOverrideMessageConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns true if the conditions for upgrade compatibility failure are met.
        /// requires:
        ///     First value: Atomic release.
        ///     Second value: Family object.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Too few values, or values of the wrong type, mean no warning.
            if (values.Length < 2) return false;

            IRelease release = values[0] as IRelease;
            IFamily family = values[1] as IFamily;
            if (family == null || release == null) return false;

            var message = String.Empty;
            if (release.CompatibilityOverrideReason == OverrideReason.OR_CompatibilityUpgrade)
            {
                var envsWhereUpgradeFails = EnvironmentFilter.GetEnvironmentsWhereUpgradeWillFail(release);
                // Environments that share a name are listed once; if none are left, the message
                // stays empty and the result is false.
                IEnumerable<string> displayNames = envsWhereUpgradeFails.Select(env => env.Name).Distinct();
                if (displayNames.Any())
                {
                    message = string.Format(Localization.InstallerViewModel_IncompatibleVersionInstalledInOtherEnvs,
                        String.Join(Environment.NewLine, displayNames));
                }
            }

            return !string.IsNullOrEmpty(message);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
