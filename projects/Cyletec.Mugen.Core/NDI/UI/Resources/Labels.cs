namespace Cyletec.NDI.UI.Resources
{
    /// <summary>
    /// Button and title words of the standard popups, from the application's localized strings.
    /// </summary>
    public static class Labels
    {
        public static string OK => Cyletec.Mugen.Localization.InstallerViewModel_OK;

        public static string Cancel => Cyletec.Mugen.Localization.InstallerViewModel_Cancel;

        public static string Yes => Cyletec.Mugen.Localization.InstallerViewModel_YES;

        public static string No => Cyletec.Mugen.Localization.InstallerViewModel_NO;

        public static string Error => Cyletec.Mugen.Localization.InstallerDesktopView_Error;
    }
}
