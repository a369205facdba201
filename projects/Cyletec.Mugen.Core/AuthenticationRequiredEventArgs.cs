using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Event arguments using when an authentication is required from the NDI Launcher.
    /// </summary>
    public class AuthenticationRequiredEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationRequiredEventArgs"/> class.
        /// </summary>
        /// <param name="serverInfo">The requested <see cref="IServerInfo"/> from the source.</param>
        /// <param name="engineMode">The current <see cref="InstallerEngineMode"/> of the <see cref="InstallationCoordinatorViewModel"/>.</param>
        /// <param name="currentInstallationPackage">
        /// The current installation package. 
        /// This would be null in the case of installing an environment from the create an environment wizard.
        /// </param>
        public AuthenticationRequiredEventArgs(IServerInfo serverInfo, InstallerEngineMode engineMode, IRelease currentInstallationPackage = null)
        {
            // serverInfo is required in both constructors; the release and upgrade URL may be
            // null.
            if(serverInfo == null)
            {
                throw new ArgumentNullException("serverInfo");
            }

            ServerInfo = serverInfo;
            CurrentInstallationPackage = currentInstallationPackage;
            EngineMode = engineMode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationRequiredEventArgs"/> class.
        /// </summary>
        /// <param name="serverInfo">
        /// The requested <see cref="IServerInfo"/> from the source.
        /// This constructor is called from a self-contained package. 
        /// Except that the <paramref name="upgradeFileUrl"/> is coming from a self-contained package, it will follow the already existing flow.
        /// </param>
        /// <param name="engineMode">The current <see cref="InstallerEngineMode"/> of the <see cref="InstallationCoordinatorViewModel"/>.</param>
        /// <param name="upgradeFileUrl">The upgrade file url contained in an upgrade file.</param>
        public AuthenticationRequiredEventArgs(IServerInfo serverInfo, InstallerEngineMode engineMode, string upgradeFileUrl)
        {
            if(serverInfo == null)
            {
                throw new ArgumentNullException("serverInfo");
            }

            UpgradeFileUrl = upgradeFileUrl;
            ServerInfo = serverInfo;
            EngineMode = engineMode;
        }

        /// <summary>
        /// Gets the upgrade file URL.
        /// </summary>
        public string UpgradeFileUrl { get; private set; }

        /// <summary>
        /// Gets the <see cref="IServerInfo"/> properties.
        /// </summary>
        public IServerInfo ServerInfo { get; private set; }

        /// <summary>
        /// Gets or sets the current installation package.
        /// </summary>
        public IRelease CurrentInstallationPackage { get; set; }

        /// <summary>
        /// Gets or sets the current engine mode.
        /// </summary>
        public InstallerEngineMode EngineMode { get; set; }
    }
}
