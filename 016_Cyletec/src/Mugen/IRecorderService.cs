/*
 * Declares queries over recorded installations. It exposes the known platforms and releases as
 * IMugenSet collections. It answers whether a release is installed, by id or by family name and
 * version, either in one environment or anywhere. It also sets, clears, checks and fetches a
 * default environment per platform.
 */
using System;
using System.Collections.Generic;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen {
    public interface IRecorderService {
        IMugenSet<IPlatform> Platforms { get; }

        IList<Guid> GetGlobalReleasesInstalled(IFamily family);

        bool IsInstalledAnywhere(Guid releaseId, bool isGlobal);

        void SetDefaultEnvironment(IPlatform platform, IEnvironmentInfo environment);
        void ClearDefaultEnvironment(IPlatform platform);
        /// <summary>
        /// Follows the Try pattern: the bool result reports success and the environment comes back
        /// through the out parameter.
        /// </summary>
        bool TryGetDefaultEnvironment(IPlatform platform, out IEnvironmentInfo environment);
        bool HasDefaultEnvironment(IPlatform platform);
        /// <summary>
        /// The default environment can be looked up by platform name as well as by platform object.
        /// </summary>
        IEnvironmentInfo GetDefaultEnvironment(string platformName);
        IEnvironmentInfo GetDefaultEnvironment(IPlatform platform);

        /// <summary>
        /// NDI components are checked without any environment argument, by family name and version
        /// or by id.
        /// </summary>
        bool IsNDIComponentInstalled(string componentFamilyName, string componentVersion);
        bool IsNDIComponentInstalled(Guid componentId);
        /// <summary>
        /// The target environment can be given either as a path string or as an IEnvironmentInfo.
        /// </summary>
        bool IsInstalled(string familyName, string releaseVersion, string environmentPath);
        bool IsInstalled(string familyName, string releaseVersion, IEnvironmentInfo environment);
        
        bool IsInstalled( Guid releaseId, string environmentPath );
        bool IsInstalled( Guid releaseId, IEnvironmentInfo environment );
        /// <summary>
        /// Filters installed releases by their PackagingFormat.
        /// </summary>
        IEnumerable<IRelease> GetInstalledReleasesByFormat( PackagingFormat format );
        IMugenSet<IRelease> Releases { get; }
    }
}
