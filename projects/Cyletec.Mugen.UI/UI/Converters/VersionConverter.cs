/*
 * Builds the version label for a release from two bound values, the release first and its family
 * second. The None and Rollback placeholder releases map to localized texts, and Rollback shows
 * the version of the family's rollback release. Any other release gives its version, followed by
 * its two-letter language codes when it has locales.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.converters
{
    public class VersionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than two values, or values of the wrong types, give an empty label rather than
            // an error.
            if (values == null || values.Length < 2)
            {
                return string.Empty;
            }

            IRelease release = values[0] as IRelease;
            IFamily family = values[1] as IFamily;

            if (release == null || family == null)
            {
                return string.Empty;
            }

            // These are reference comparisons against the shared placeholder instances.
            if (release == Release.None)
            {
                return Localization.Labels_NotIncluded;
            }

            if (release == Release.Rollback)
            {
                return string.Format(Localization.InstallerDesktopView_Rollback, family.RollbackRelease.Version);
            }

           string text = string.Empty;
           string relVersion = release.Version;
            if (release.Locales.Any()) 
            {
                // Example: version "2.1" with locales en-US and fr-FR gives "2.1 (en, fr)";
                // Substring(0, 2) needs each tag to be at least two characters long.
                text = string.Format("{0} ({1})", relVersion, string.Join(", ", release.Locales.Select(l => l.IetfLanguageTag.Substring(0, 2)).ToArray()));
            }
            else
            {
                text = relVersion;              
            }

            return text;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
