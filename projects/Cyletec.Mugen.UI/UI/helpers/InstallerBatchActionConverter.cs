/*
 * Gives the localized wording for applying one InstallerAction to every item at once, and works in
 * one direction only. It handles null and unlisted values like InstallerActionConverter but reads
 * the All_ strings, and it has no batch text for IA_Dependency.
 */
using Cyletec.NDI.Installer;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Cyletec.Mugen.ui.helpers
{
    [ValueConversion(typeof(InstallerAction), typeof(string))]
    public class InstallerBatchActionConverter : IValueConverter
    {
        /// <summary>
        /// Converts <see cref="InstallerAction"/> batch action to <see cref="string"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            InstallerAction? installerAction = value as InstallerAction?;

            // Null or a value that is not an InstallerAction gives the error text.
            if (!installerAction.HasValue)
            {
                return Localization.InstallerAction_Error;
            }
            else
            {
                string installerActionString = Localization.InstallerAction_Unknown; ;

                // Values without a case here, IA_Dependency among them, keep the unknown text set
                // above.
                switch (installerAction.Value)
                {
                    case InstallerAction.IA_NoAction:
                        installerActionString = Localization.InstallerAction_All_NoAction;
                        break;
                    case InstallerAction.IA_Reinstall:
                        installerActionString = Localization.InstallerAction_All_Reinstall;
                        break;
                    case InstallerAction.IA_Update:
                        installerActionString = Localization.InstallerAction_All_Update;
                        break;
                    case InstallerAction.IA_Uninstall:
                        installerActionString = Localization.InstallerAction_All_Uninstall;
                        break;
                }

                return installerActionString;
            }
        }

        /// <summary>
        /// Converts <see cref="string"/> to <see cref="InstallerAction"/>. (Not supported)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Bindings that use this converter must be one-way; a two-way binding would reach this
            // throw when it writes back.
            throw new System.NotSupportedException();
        }
    }
}
