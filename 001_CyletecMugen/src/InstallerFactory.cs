namespace Cyletec.Mugen
{
    using Cyletec.NDI.Common.Models;

    /// <summary>
    /// Factory creating the installer matching a package's packaging format
    /// </summary>
    public class InstallerFactory
    {
        /// <summary>
        /// This method returns the IInstaller instance used for exporting / importing an Environment regardless of
        /// the packaging format used by the application that installed the Environment 
        /// </summary>
        /// <returns>a zarf v1 installer</returns>
        public static IInstaller CreateEnvironmentExportImportInstance()
        {
            // Export and import always use the zarf installer; the legacy one throws
            // NotSupportedException for them.
            return GetZarfInstaller();
        }

        /// <summary>
        /// The released factory to create an appropriate installer
        /// in *most* cases this means based on the package you want to 
        /// install.
        /// </summary>
        /// <param name="releaseToInstall">Package which is being installed, NULL if not applicable </param>
        /// <returns>either an mugen or a zarf v1 installer, or null for an unknown packaging format</returns>
        public static IInstaller CreateCompatibleInstance(IRelease releaseToInstall = null)
        {
            // With no package given, the legacy installer is the default.
            if (releaseToInstall == null)
            {
                return GetLegacyInstaller();
            }

            IInstaller installer = null;

            switch (releaseToInstall.PackagingFormat)
            {
                case PackagingFormat.Zip:
                    installer = GetLegacyInstaller();
                    break;
                case PackagingFormat.Zarf:
                    installer = GetZarfInstaller();
                    break;
            }

            // Null for any packaging format other than Zip or Zarf; callers must check for it.
            return installer;
        }

        /// <summary>
        /// Internal method to generate zarf v1 installer
        /// </summary>
        /// <returns></returns>
        private static IInstaller GetZarfInstaller()
        {
            return new MugenZarfV1Installer();
        }

        /// <summary>
        /// Internal method to generate legacy installer
        /// </summary>
        /// <returns>mugen</returns>
        private static IInstaller GetLegacyInstaller()
        {
            return new MugenInstaller();
        }
    }
}
