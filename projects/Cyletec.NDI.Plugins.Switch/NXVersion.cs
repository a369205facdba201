namespace Cyletec.NDI.Plugins.NX
{
    using Cyletec.Mugen;

    /// <summary>
    /// NX SDK and HotBridge versions.
    /// </summary>
    public class NXVersion
    {
        #region Constructors And Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NXVersion"/> class.
        /// </summary>
        public NXVersion()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NXVersion"/> class.
        /// </summary>
        /// <param name="targetVersion">
        /// Target version.
        /// </param>
        public NXVersion(string targetVersion)
        {
            // Only the SDK version is set here; HotBridgeVersion stays null until assigned.
            this.SdkVersion = new NXSdkVersion(targetVersion);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets Target.
        /// </summary>
        [DevkitVersion("SDK")]
        public NXSdkVersion SdkVersion { get; set; }

        /// <summary>
        /// Gets or sets Bridge.
        /// </summary>
        [DevkitVersion("Bridge")]
        public NXHotBridgeVersion HotBridgeVersion { get; set; }
        #endregion
    }
}
