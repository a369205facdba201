/*
 * Builds the upgrade-compatibility warning text for a release from the same checks that the
 * boolean CompatibilityOverrideMessageConverter uses, so a text binding and a visibility binding
 * agree. The text is the localized format string filled with the names of the environments where
 * the upgrade fails, one per line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.converters
{
    public class CompatibilityOverrideMessageTextConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns the text for the message when opening a release for installation.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // When fewer than two values arrive, or either has the wrong type, the boolean false
            // is returned rather than a string.
            if (values.Length < 2) return false;

            IRelease release = values[0] as IRelease;
            IFamily family = values[1] as IFamily;
            if (family == null || release == null) return false;


            var message = String.Empty;
            if (release.CompatibilityOverrideReason == OverrideReason.OR_CompatibilityUpgrade)
            {
                var envsWhereUpgradeFails = EnvironmentFilter.GetEnvironmentsWhereUpgradeWillFail(release);
                IEnumerable<string> displayNames = envsWhereUpgradeFails.Select(env => env.Name).Distinct();
                if (displayNames.Any())
                {
                    message = string.Format(Localization.InstallerViewModel_IncompatibleVersionInstalledInOtherEnvs,
                        String.Join(Environment.NewLine, displayNames));
                }
            }

            // An empty string means there is nothing to warn about.
            return message;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
