using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyletec.Mugen.Extensions;
using static Cyletec.NDI.Common.Constants;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen
{
  /// <summary>
  /// Extension helpers over IEnvironmentInfo; only some members check for a null environment, the
  /// others fail on first access.
  /// </summary>
  public static class EnvironmentInfoExtensions
  {
    /// <summary>
    /// Returns the full filesystem path where the target <see cref="IEnvironmentInfo"/> is installed.
    /// </summary>
    /// <param name="environment">The <see cref="IEnvironmentInfo"/> to resolve.</param>
    /// <returns>A <see cref="string"/> containing the full filesystem path where the <see cref="IEnvironmentInfo"/> is installed.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="environment"/> is null.</exception>
    public static string GetInstallationPath(this IEnvironmentInfo environment)
    {
      if (environment == null) throw new ArgumentNullException("environment");
      // Root is expanded before combining, so a Root of "%ProgramData%\Envs" with Name "Dev"
      // yields the expanded folder plus "\Dev".
      return Path.Combine(Environment.ExpandEnvironmentVariables(environment.Root), environment.Name);
    }

    /// <summary>
    /// Determines if the SPECIFIC VERSION of the SDK represented by the target <see cref="IRelease"/> is installed.
    /// </summary>
    /// <remarks>
    /// Does NOT return true if an SDK in the same <see cref="IPackageFamily"/> is installed, but of a higher or lower version.  This method will ONLY return true
    /// if the SPECIFIC version of the package represented by the target <see cref="IRelease"/> is installed.
    /// </remarks>
    /// <param name="environment">The <see cref="IEnvironmentInfo"/> to check for the presence of the target <paramref name="package"/>.</param>
    /// <param name="package">The <see cref="IRelease"/> to search for in the target <see cref="IEnvironmentInfo"/>.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="environment"/> is null.</exception>
    public static bool IsInstalled(this IEnvironmentInfo environment, IRelease package)
    {
      if (environment == null) throw new ArgumentNullException("environment");
      // A null package is not checked here and throws on reading its Id.
      return environment.IsInstalled(package.Id);
    }

    /// <summary>
    /// Determines if the SPECIFIC VERSION of the SDK represented by the target <see cref="IRelease"/> is installed.
    /// </summary>
    /// <remarks>
    /// Does NOT return true if an SDK in the same <see cref="IPackageFamily"/> is installed, but of a higher or lower version.  This method will ONLY return true
    /// if the SPECIFIC version of the package represented by the target <see cref="IRelease"/> is installed.
    /// </remarks>
    /// <param name="environment">The <see cref="IEnvironmentInfo"/> to check for the presence of the target <paramref name="packageId"/>.</param>
    /// <param name="packageId">The <see cref="Guid"/> Id of the <see cref="IRelease"/> to search for in the target <see cref="IEnvironmentInfo"/>.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="environment"/> is null.</exception>
    public static bool IsInstalled(this IEnvironmentInfo environment, Guid packageId)
    {
      if (environment == null) throw new ArgumentNullException("environment");
      // Matches only the exact release Id, so another version of the same family does not count.
      return environment.InstalledPackageIds.Any(pId => pId == packageId);
    }

    public static void AddSdks(this IEnvironmentInfo environment, IEnumerable<IRelease> sdks)
    {
      // Registers each release under its family Id; a null sdks sequence or null Family throws.
      sdks.ForEach(sdk => environment.AddSdk(sdk.Family.Id, sdk.Id));
    }

    public static bool AnyLocalPackagesInstalled(this IEnvironmentInfo environment)
    {
      // True as soon as any package Id is recorded, regardless of which environment root it came
      // from.
      return environment.InstalledPackageIds.Any();
    }

    /// <summary>
    /// Returns true if the environment has the specified platform in it's <see cref="IEnvironmentInfo.Sdks"/>.
    /// </summary>
    public static bool HasPlatform(this IEnvironmentInfo environment, Guid platformId)
    {
      // A null Sdks list is treated as having no platforms rather than throwing.
      if (environment.Sdks == null) return false;
      // Flattens every SDK's platform references, so a platform shared by several SDKs still
      // matches once.
      return environment.Sdks.SelectMany(sdk => sdk.PlatformRefs).Any(pId => pId == platformId);
    }

    /// <summary>
    /// Returns the computed path to the CyletecSDK directory within an Environment.
    /// </summary>
    /// <param name="environment">Environment to build directory path out of.</param>
    /// <returns>A fully qualified path to the CyletecSDK directory.</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static string GetCyletecSDKPath(this IEnvironmentInfo environment)
    {
      if (environment == null) throw new ArgumentNullException("environment");
      // Builds on GetInstallationPath, so environment variables in Root are already expanded.
      return Path.Combine(environment.GetInstallationPath(), "CyletecSDK");
    }

    public static bool IsDocumentation(this IEnvironmentInfo environment)
    {
      if (environment.Sdks == null) return false;
      // One documentation family among the SDKs is enough to make the whole environment count as
      // documentation.
      return environment.Sdks.Any(sdk => sdk.Family.IsDocumentationSDK());
    }

    /// <summary>
    /// Determines if the environment is considered a "pure zarf environment".
    /// </summary>
    /// <remarks>
    /// A 'pure zarf environment' is an environment that is composed entirely of zarf environment objects.
    /// <br/>
    /// This is needed because Non-Zarf objects will not work properly from within a Zarf environment.
    /// <br/><br/>
    /// The method will return false if the environment contains any:
    ///   * Manual installation
    ///   * Installer Manifest installation
    ///   * External installation
    /// </remarks>
    /// <param name="environment">The environment to check.</param>
    /// <exception cref="ArgumentNullException"></exception>
    public static bool IsEnvironmentPureZarf(this IEnvironmentInfo environment)
    {
      if (environment == null) throw new ArgumentNullException("environment");

      // All over an empty list is true, so an environment with no SDKs and no installed releases
      // counts as pure.
      var allAreZarf = environment.Sdks.All(r => r.PackagingFormat == PackagingFormat.Zarf);
      // Unlike HasPlatform, a null Sdks or InstalledReleases list is not guarded here and throws.
      var allInstalledAreZarf = environment.InstalledReleases.All(r => r.PackagingFormat == PackagingFormat.Zarf);

      // isEnvironmentPureZarf == if any of the above variables are false, then the environment is not pure zarf so return false
      return allAreZarf && allInstalledAreZarf;
    }

    public static bool IsGenericPlatform(this IEnvironmentInfo environment)
    {
      // Exact, case-sensitive match on the platform name "Platform".
      return environment.Sdks.Any(r => r.Platforms.Any(p => p.Name == "Platform"));
    }
  }
}
