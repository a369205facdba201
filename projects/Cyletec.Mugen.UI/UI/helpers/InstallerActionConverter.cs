/*
 * Turns an InstallerAction into its localized display text and turns that text back into the
 * action, so actions can be shown and picked as strings. Both directions compare against the same
 * Localization strings, so the round trip holds only for the five actions named in both and for
 * text produced under the current resource culture.
 */
using Cyletec.NDI.Installer;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.helpers
{
    [ValueConversion(typeof(InstallerAction), typeof(string))]
    public class InstallerActionConverter : IValueConverter
    {
        /// <summary>
        /// Converts <see cref="InstallerAction"/> Enum to <see cref="string"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Null or a value of another type leaves the nullable empty, which gives the error
            // text instead of an exception.
            InstallerAction? installerAction = value as InstallerAction?;

            if (!installerAction.HasValue)
            {
                return Localization.InstallerAction_Error;
            }
            else
            {
                // Enum values not listed below keep this unknown text.
                string installerActionString = Localization.InstallerAction_Unknown; ;

                // Example: IA_Update becomes the InstallerAction_Update text, and ConvertBack maps
                // that same text back to IA_Update.
                switch (installerAction.Value)
                {
                    case InstallerAction.IA_NoAction:
                        installerActionString = Localization.InstallerAction_NoAction;
                        break;
                    case InstallerAction.IA_Uninstall:
                        installerActionString = Localization.InstallerAction_Uninstall;
                        break;
                    case InstallerAction.IA_Dependency:
                        installerActionString = Localization.InstallerAction_Dependency;
                        break;
                    case InstallerAction.IA_Reinstall:
                        installerActionString = Localization.InstallerAction_Reinstall;
                        break;
                    case InstallerAction.IA_Update:
                        installerActionString = Localization.InstallerAction_Update;
                        break;
                }

                return installerActionString;
            }
        }

        /// <summary>
        /// Converts <see cref="string"/> to <see cref="InstallerAction"/> Enum.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            string installerActionString = value as string;

            // A null or non-string value falls back to IA_NoAction instead of failing.
            if (installerActionString == null)
            {
                return InstallerAction.IA_NoAction;
            }
            else
            {
                InstallerAction installerAction = InstallerAction.IA_NoAction;

                // Matching is exact and case-sensitive. Text that matches none of the five
                // strings, such as the error or unknown text from Convert, also ends as
                // IA_NoAction. If two localized strings were equal, the earlier branch would win.
                if (installerActionString == Localization.InstallerAction_NoAction)
                {
                    installerAction = InstallerAction.IA_NoAction;
                }
                else if (installerActionString == Localization.InstallerAction_Uninstall)
                {
                    installerAction = InstallerAction.IA_Uninstall;
                }
                else if (installerActionString == Localization.InstallerAction_Dependency)
                {
                    installerAction = InstallerAction.IA_Dependency;
                }
                else if (installerActionString == Localization.InstallerAction_Reinstall)
                {
                    installerAction = InstallerAction.IA_Reinstall;
                }
                else if (installerActionString == Localization.InstallerAction_Update)
                {
                    installerAction = InstallerAction.IA_Update;
                }

                return installerAction;
            }
        }
    }
}
