namespace Cyletec.Mugen
{
    using Cyletec.NDI.Common.Models;
    using Unity;

    /// <summary>
    /// Factory creating the installer matching a package's packaging format
    /// </summary>
    public class InstallerFactory : IInstallerFactory
    {
        private readonly IUnityContainer _services;

        public InstallerFactory(IUnityContainer services)
        {
            _services = services;
        }

        /// <summary>
        /// The installer registered under the packaging format's name.
        /// </summary>
        public IInstaller GetInstaller(PackagingFormat packagingFormat)
        {
            return _services.Resolve<IInstaller>(packagingFormat.ToString());
        }

        /// <summary>
        /// This method returns the IInstaller instance used for exporting / importing an Environment regardless of
        /// the packaging format used by the application that installed the Environment 
        /// </summary>
        /// <returns>a zarf v1 installer</returns>
        public IInstaller CreateEnvironmentExportImportInstance()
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
        public IInstaller CreateCompatibleInstance(IRelease releaseToInstall = null)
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
        private IInstaller GetZarfInstaller()
        {
            return GetInstaller(PackagingFormat.ZarfV1);
        }

        /// <summary>
        /// Internal method to generate legacy installer
        /// </summary>
        /// <returns>mugen</returns>
        private IInstaller GetLegacyInstaller()
        {
            return GetInstaller(PackagingFormat.Legacy);
        }
    }
}
