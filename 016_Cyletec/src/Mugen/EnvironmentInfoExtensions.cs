using Microsoft.Practices.Unity;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Extension methods for EnvironmentInfo.
    /// </summary>
    public static class EnvironmentInfoExtensions
    {
        /// <summary>
        /// Gets the installation path for an environment. This assume normal packaging format.
        /// </summary>
        public static string GetInstallationPath(this IEnvironmentInfo environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            // Root may hold %VAR% tokens, so it is expanded before the environment name is
            // appended; a root of "%LOCALAPPDATA%\Envs" and name "Dev" gives the expanded folder
            // followed by "\Dev".
            return Path.Combine(Environment.ExpandEnvironmentVariables(environment.Root), environment.Name);
        }

        /// <summary>
        /// Determines if a specified package is installed within the current environment
        /// </summary>
        public static bool IsInstalled(this IEnvironmentInfo environment, IRelease package)
        {
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            // The package is dereferenced before its Id is read, so a null package throws a
            // NullReferenceException rather than an ArgumentNullException.
            return environment.IsInstalled(package.Id);
        }

        /// <summary>
        /// Determines if a specified package is installed within the current environment
        /// </summary>
        public static bool IsInstalled(this IEnvironmentInfo environment, Guid packageId)
        {
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            return environment.InstalledPackageIds.Any(pId => pId == packageId);
        }

        /// <summary>
        /// Adds a latest SDK of a particular family.
        /// </summary>
        public static void AddSdks(this EnvironmentInfo environment, IEnumerable<IRelease> sdks)
        {
            // Each SDK is added by its family ID and its own ID; a release with no Family would
            // throw here.
            sdks.ForEach(sdk => environment.AddSdk(sdk.Family.Id, sdk.Id));
        }

        /// <summary>
        /// Simple method that checks if the InstalledPackageIds for this environment has any values
        /// </summary>
        public static bool AnyLocalPackagesInstalled(this IEnvironmentInfo environment)
        {
            return environment.InstalledPackageIds.Any();
        }

        /// <summary>
        /// Indicates whether the specified SDK supports the platform identified by the specified ID.
        /// </summary>
        public static bool HasPlatform(this IEnvironmentInfo environment, Guid platformId)
        {
            // A null Sdks collection counts as no platform rather than an error, and the result is
            // true if any SDK lists the platform.
            return environment.Sdks?.SelectMany(sdk => sdk.PlatformRefs).Any(pId => pId == platformId) ?? false;
        }

        /// <summary>
        /// Gets the path to the directory where SDKs are to be installed.
        /// </summary>
        public static string GetCyletecSDKPath(this IEnvironmentInfo environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException("environment");
            }

            // The SDK folder always sits directly under the installation path, so it moves
            // whenever Root or Name change.
            return Path.Combine(GetInstallationPath(environment), "CyletecSDK");
        }

        /// <summary>
        /// Determines whether the specified environment has a documentation family.
        /// </summary>
        public static bool IsDocumentation(this IEnvironmentInfo environment)
        {
            // An environment counts as documentation if any one of its SDKs belongs to a
            // documentation family, even when the others do not.
            return environment.Sdks?.Any(sdk => sdk.Family.IsDocumentationSDK()) ?? false;
        }
    }
}
