using System;
using System.Collections.Generic;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Read-only queries about installed releases and default environments, used by prechecks.
    /// </summary>
    public interface IRecorderService
    {
        IMugenSet<IPlatform> Platforms { get; }

        #region Installed Components

        /// <summary>
        /// Gets all of the globally installed releases.
        /// </summary>
        /// <param name="family">Family to select from.</param>
        /// <returns>Guids of someone matched.</returns>
        IList<Guid> GetGlobalReleasesInstalled(IFamily family);
        /// <summary>
        /// The isGlobal flag limits the check to releases installed globally.
        /// </summary>
        bool IsInstalledAnywhere(Guid releaseId, bool isGlobal);

        #endregion

        #region Default Environments
        /// <summary>
        /// Each platform has at most one default environment, set, cleared and looked up per
        /// platform.
        /// </summary>
        void SetDefaultEnvironment(IPlatform platform, IEnvironmentInfo environment);
        void ClearDefaultEnvironment(IPlatform platform);
        /// <summary>
        /// Reports through its return value when no default has been set, instead of needing
        /// HasDefaultEnvironment first.
        /// </summary>
        bool TryGetDefaultEnvironment(IPlatform platform, out IEnvironmentInfo environment);
        bool HasDefaultEnvironment(IPlatform platform);
        /// <summary>
        /// Looks a platform up by name rather than by object.
        /// </summary>
        IEnvironmentInfo GetDefaultEnvironment(string platformName);
        IEnvironmentInfo GetDefaultEnvironment(IPlatform platform);
        #endregion

        #region PrecheckCalls
        /// <summary>
        /// Gets whether an TORRALIX Component is installed
        /// </summary>
        /// <param name="componentFamilyName">Family for the component</param>
        /// <param name="componentVersion">Must be version like NDS.VERSION</param>
        bool IsNDIComponentInstalled(string componentFamilyName, string componentVersion);

        /// <summary>
        /// Gets whether an TORRALIX Component is installed
        /// </summary>
        /// <param name="componentId">Id of the component</param>
        bool IsNDIComponentInstalled(Guid componentId);
        #endregion

        #region IsInstalled

        /// <summary>
        /// Each check comes in two forms, taking either the environment object or its path.
        /// </summary>
        bool IsInstalled(string familyName, string releaseVersion, string environmentPath);
        bool IsInstalled(string familyName, string releaseVersion, IEnvironmentInfo environment);
        bool IsInstalled(Guid releaseId, string environmentPath);
        bool IsInstalled(Guid releaseId, IEnvironmentInfo environment);

        /// <summary>
        /// Installed releases filtered by packaging format, for example when choosing an installer.
        /// </summary>
        IEnumerable<IRelease> GetInstalledReleasesByFormat(PackagingFormat format);
        #endregion

        IMugenSet<IRelease> Releases { get; }
    }
}
