using Cyletec.NDI.Common.Models;
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Record of what is installed in each environment, kept as a context so it can be joined with
    /// a manifest.
    /// </summary>
    public interface IRecorder : IMugenContext
    {
        #region Installed Components

        /// <summary>
        /// Ids of the SDK families installed in any environment.
        /// </summary>
        IList<Guid> GetAllInstalledSDKFamilies();

        /// <summary>
        /// Gets all of the globally installed releases.
        /// </summary>
        /// <param name="family">Family to select from.</param>
        /// <returns>Guids of someone matched.</returns>
        IList<Guid> GetGlobalReleasesInstalled(IFamily family);
        #endregion

        #region Recording Installation

        /// <summary>
        /// Each Record and Remove method returns whether the change took place.
        /// </summary>
        bool RecordEnvironment(IEnvironmentInfo environment);
        /// <summary>
        /// Links the release to a single environment given by id; other environments are
        /// unaffected.
        /// </summary>
        bool RecordPackage(IRelease pkg, Guid environmentId);

        /// <summary>
        /// Remove a package group from the corresponding environment. 
        /// This most likely corresponds to setting the install path of all packages in the fammily to empty
        /// </summary>
        bool RemovePackageGroup(Guid familyId, Guid environmentKey);

        /// <summary>
        /// Remove a package from the corresponding environment. 
        /// This most likely corresponds to setting the install path of an individual package to empty
        /// </summary>
        bool RemovePackage(Guid releaseId, Guid environmentId);

        /// <summary>
        /// Kill a package. Deletes all instances of the release across environments.
        /// This function is best suited for Release/SDK Recovery only!
        /// </summary>
        bool KillPackage(Guid releaseId);
        /// <summary>
        /// Counterpart of KillPackage for a whole family across all environments.
        /// </summary>
        bool KillPackageGroup(Guid familyId);
        #endregion

        /// <summary>
        /// Ids of the releases in the family that are installed in the environment.
        /// </summary>
        IList<Guid> GetInstalled(IEnvironmentInfo environment, IFamily group);
        bool IsInstalled(IRelease pkg, IEnvironmentInfo environment);
        bool IsInstalled(string familyName, string releaseVersion, IEnvironmentInfo environment);
        bool IsInstalled(Guid releaseId, IEnvironmentInfo environment);
        /// <summary>
        /// The Guid overload also takes an isGlobal flag that the release overload does not.
        /// </summary>
        bool IsInstalledAnywhere(IRelease package);
        bool IsInstalledAnywhere(Guid releaseId, bool isGlobal);
        /// <summary>
        /// Default environments are tracked per platform, so removing one takes only the platform
        /// id.
        /// </summary>
        void AddDefaultEnvironment(DefaultEnvironment defaultEnvironment);
        void RemoveDefaultEnvironment(Guid platformId);
        IMugenSet<DefaultEnvironment> DefaultEnvironments { get; }

        #region Resyncing Installation with Recorder
        /// <summary>
        /// Syncs the recorded packages with the given manifest.
        /// </summary>
        void UpdateRecorderPackages(IManifest manifest);
        /// <summary>
        /// The overload taking an environment returns a count, and the overload taking only a path
        /// returns a bool; explicitPath, if given, overrides the default location.
        /// </summary>
        int ValidateEnvironmentIndex(IEnvironmentInfo environment, string explicitPath = null);
        bool ValidateEnvironmentIndex(string explicitPath);
        /// <summary>
        /// Loads a recorder from the index stored at that path.
        /// </summary>
        IRecorder LoadEnvironmentIndex(string explicitPath);
        /// <summary>
        /// Saving returns whether the write succeeded, so callers can react to a failure.
        /// </summary>
        bool Save();
        bool SaveEnvironments();
        bool SaveEnvironmentIndex(IEnvironmentInfo environment);
        void AddEnvironmentIndex(IEnvironmentInfo environment);

        #endregion
    }
}
