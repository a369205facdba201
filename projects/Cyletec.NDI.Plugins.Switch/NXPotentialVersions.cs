namespace Cyletec.NDI.Plugins.NX
{
    using System.Collections.Generic;

    using Cyletec.Mugen;

    /// <summary>
    /// List of SDK and HotBridge version.
    /// </summary>
    public class NXPotentialVersions
    {
        #region Constructors And Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NXPotentialVersions"/> class.
        /// </summary>
        public NXPotentialVersions()
        {
            // Both lists start empty and never null, so callers can add and count without null
            // checks.
            this.BridgeVersions = new List<NXHotBridgeVersion>();
            this.TargetVersions = new List<NXSdkVersion>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NXPotentialVersions"/> class.
        /// </summary>
        /// <param name="target">
        /// Target version.
        /// </param>
        /// <param name="bridge">
        /// Bridge version.
        /// </param>
        public NXPotentialVersions(string target, string bridge = null)
        {
            this.BridgeVersions = new List<NXHotBridgeVersion>();
            this.TargetVersions = new List<NXSdkVersion>();
            // A null or empty bridge or target string adds no entry, so this constructor can leave
            // both lists empty.
            if (!string.IsNullOrEmpty(bridge))
            {
                this.BridgeVersions.Add(new NXHotBridgeVersion(bridge));
            }

            if (!string.IsNullOrEmpty(target))
            {
                this.TargetVersions.Add(new NXSdkVersion(target));
            }
        }
        #endregion

        #region Public Methods And Operators

        /// <summary>
        /// Add target version.
        /// </summary>
        /// <param name="targetVersion">
        /// Target version.
        /// </param>
        public void AddTargetVersion(string targetVersion)
        {
            // No filtering is done here: empty strings and duplicates are kept, in insertion
            // order. UpdateAsync uses the first target entry, so the order of these calls matters.
            this.TargetVersions.Add(new NXSdkVersion(targetVersion));
        }

        /// <summary>
        /// Add bridge version.
        /// </summary>
        /// <param name="bridgeVersion">
        /// The bridge version.
        /// </param>
        public void AddBridgeVersion(string bridgeVersion)
        {
            this.BridgeVersions.Add(new NXHotBridgeVersion(bridgeVersion));
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets Bridge versions.
        /// </summary>
        [DevkitVersion("Bridge")]
        public IList<NXHotBridgeVersion> BridgeVersions { get; set; }

        /// <summary>
        /// Gets or sets Target versions.
        /// </summary>
        [PotentialVersions("SDK", false)]
        public IList<NXSdkVersion> TargetVersions { get; set; }
        #endregion
    }
}
