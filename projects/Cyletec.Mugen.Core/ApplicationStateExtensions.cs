using Cyletec.Mugen;
using Cyletec.NDI.App;

namespace Cyletec.Mugen
{
    public static class ApplicationStateExtensions
    {
        #region State Properties
        /// <summary>
        /// Determines whether or not File List validation and default package selection should be bypassed.
        /// Default package selection is bypassed when the value is true, and enforced when it is false.
        /// File List validation is bypassed when the value is true, and enforced when it is false (Not used).
        /// If the Setting named "UnsafePackageSelectionEnabled" is not defined it will default to false.
        /// </summary>
        public static bool SafetiesAreOff(this IApplicationState applicationState)
        {
            // An absent setting reads as false; a value that cannot be converted to bool throws.
            return applicationState.Settings.GetSettingValue("UnsafePackageSelectionEnabled", false);
        }
        #endregion
    }
}
