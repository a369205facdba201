using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyletec.Mugen {
    /// <summary>
    /// Records which releases are installed in which environments and which environment is the
    /// default per platform.
    /// </summary>
    public interface IRecorder : IMugenContext {
        /// <summary>
        /// Returns a list of all of the SDKs installed
        /// </summary>
        /// <returns>List of SDKs installed</returns>
        IList<Guid> GetAllInstalledSDKFamilies();

        /// <summary>
        /// Gets the global releases of the family type
        /// </summary>
        /// <param name="family">The family to look for</param>
        /// <returns>List of SDK releases</returns>
        IList<Guid> GetGlobalReleasesInstalled(IFamily family);

        /// <summary>
        /// These methods return a success flag rather than throwing on failure.
        /// </summary>
        bool RecordEnvironment(IEnvironmentInfo environment);
        bool RecordPackage(IRelease pkg, Guid environmentId);
        // This removes the package from the environment
        bool RemovePackageGroup(Guid familyId, Guid environmentKey);
        // This removes the package from the environment
        bool RemovePackage(Guid releaseId, Guid environmentId);
        /// <summary>
        /// Kill methods take no environment id, unlike the Remove methods that work per
        /// environment.
        /// </summary>
        bool KillPackage(Guid releaseId);
        bool KillPackageGroup(Guid familyId);
        IList<Guid> GetInstalled(IEnvironmentInfo environment, IFamily group);
        bool IsInstalled(IRelease pkg, IEnvironmentInfo environment);
        bool IsInstalled(string familyName, string releaseVersion, IEnvironmentInfo environment);
        bool IsInstalled(Guid releaseId, IEnvironmentInfo environment);
        bool IsInstalledAnywhere(IRelease package);
        /// <summary>
        /// isGlobal picks between global installations and per-environment ones.
        /// </summary>
        bool IsInstalledAnywhere(Guid releaseId, bool isGlobal);

        void AddDefaultEnvironment(DefaultEnvironment defaultEnvironment);
        /// <summary>
        /// Default environments are keyed by platform, one per platform id.
        /// </summary>
        void RemoveDefaultEnvironment(Guid platformId);
        /// <summary>
        /// Call before using the recorder so its data is loaded.
        /// </summary>
        Task InitializeAsync();
        IMugenSet<DefaultEnvironment> DefaultEnvironments { get; }

        /// <summary>
        /// Reconciles recorded packages with the releases in the given manifest.
        /// </summary>
        void UpdateRecorderPackages(IManifest manifest);

        /// <summary>
        /// Returns false when the records could not be saved.
        /// </summary>
        bool Save();
    }
}
