using Cyletec.NDI.Common.Models;
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// A release manifest is a full context of releases, families, platforms and environments, plus
    /// its server and telemetry settings.
    /// </summary>
    public interface IManifest : IMugenContext
    {
        /// <summary>
        /// Version of the manifest schema, which parsers can read to tell formats apart.
        /// </summary>
        int SchemaVersion { get; set; }
        string BaseUrl { get; set; }
        string UpdateUrl { get; set; }
        bool ClientUpdateRequired { get; set; }
        string TelemetrySettings { get; set; }
        /// <summary>
        /// Kept next to TelemetrySettings, which it goes with.
        /// </summary>
        string TelemetrySettingsIV { get; set; }
        string Tag { get; set; }

        /// <summary>
        /// Combines this manifest with what the recorder holds about installed packages and returns
        /// the combined manifest.
        /// </summary>
        IManifest Join(IRecorder recorder);
        /// <summary>
        /// Returns a separate copy so that the methods that mutate a manifest can be applied
        /// without changing this instance.
        /// </summary>
        IManifest Clone();

        /// <summary>
        /// This will mutate the maintenance of the object by: 
        /// 1. BaseUrl will be set to canary, if selected 
        /// 2. All SDK Compatibilites will be retroactively applied for installed packages 
        ///     by the passed environment Id compatibility
        /// </summary>
        void SetEnvironment(IEnvironmentInfo environment);

        /// <summary>
        /// Updates the compatibility for the selected SDK via its Id and its family. 
        /// 
        /// This will affect all releases matching the family and setting the compatibily
        /// </summary>
        /// <param name="sdkIds">SDK Ids to apply</param>
        /// <param name="platformIds">PlatformIds to apply</param>
        void SetSdkCompatibility(IEnumerable<Guid> sdkIds, IEnumerable<Guid> platformIds);
    }
}
