/*
 * Validates where a new environment may be installed or exported, and builds an environment from a
 * local MEGAZARF package, all through the injected installer engine. The naming check first runs
 * the location check and returns its failure unchanged, and the async wrappers run either check on
 * the thread pool. The MEGAZARF path imports the package and joins its manifest with either the
 * local recorder or, after connecting, the server context. It then creates the environment,
 * selects one release per package family and checks disk space. For the whole operation it changes
 * two global application settings and resets them in a finally block, and it deletes a partly
 * built environment on any failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.InstallerModel;
using Cyletec.NDI.UI;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen
{
    public class InstallationServices : IInstallationServices
    {
        #region Private Fields

        /// <summary>
        /// The engine every method works through; the MEGAZARF paths that reach Recorder cast it to
        /// InstallerEngine, so there it must be that concrete type or the cast throws
        /// InvalidCastException.
        /// </summary>
        private readonly IInstallerEngine _installerEngine;

        /// <summary>
        /// Key passed to IServerInfo.TryGetUrl to look up the manifest URL whose host
        /// ValidateHostNamesMatch compares against.
        /// </summary>
        private readonly string MANIFEST_URL = "Manifest";

        #endregion

        #region Public Constructors

        public InstallationServices(IInstallerEngine installerEngine)
        {
            _installerEngine = installerEngine;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Return true if installation with given root and name is possible, return false otherwise
        /// </summary>
        public bool IsNewExperienceNamingValid(string root, string name)
        {
            bool result = false;
            // Runs the full synchronous naming check on the caller's thread; any non-empty error
            // message means invalid, so only a root and name that pass every check return true.
            if (string.IsNullOrEmpty(ValidateNewExperienceNaming(root, name).LocalizedErrorMessage))
            {
                result = true;
            }

            return result;
        }

        public Task<NamingValidationResult> ValidateNewExperienceNamingAsync(string root, string name, bool exportMode = false)
        {
            // Task.Run moves the validation, which touches the file system through DriveInfo and
            // Directory.Exists, onto the thread pool; exceptions outside the caught types surface
            // when the task is awaited.
            return Task.Run(() =>
            {
                return ValidateNewExperienceNaming(root, name, exportMode);
            });
        }

        public Task<NamingValidationResult> ValidateNewExperienceLocationAsync(string root, bool exportMode = false)
        {
            // Same thread-pool wrapper as above, but only the root checks run, without any name.
            return Task.Run(() =>
            {
                return ValidateNewExperienceLocation(root, exportMode);
            });
        }

        /// <summary>
        /// Performs all the operations needed to install a MegaZarf environment and configure it to upgrade from the server
        /// </summary>
        /// <returns></returns>
        public async Task<IEnvironmentInfo> CreateEnvironmentAndConfigureReleasesForMegaZarfInstallationAsync(string megaZarfPath, string environmentRoot,
            string environmentName, Action disconnectFromServer, Func<Task<bool>> connectToServerAsync)
        {
            // Holds the previous UnsafePackageSelectionEnabled value; it stays null if the failure
            // comes before it is read, and then finally leaves that setting untouched.
            bool? currentUnsafeSettingState = null;
            // Set only once CreateEnvironment succeeds, so the catch block deletes an environment
            // only for failures after that point.
            IEnvironmentInfo environment = null;
            try
            {
                // GetFullPath resolves a relative root against the current directory, so the
                // environment is created at an absolute path; an invalid root throws here and goes
                // through the catch with nothing yet to delete.
                var cleanEnvironmentRoot = Path.GetFullPath(environmentRoot);
                
                // Permits Netzarf to use included binaries during MEGAZARF import
                currentUnsafeSettingState = ApplicationState.GlobalSettings.GetSettingValue("UnsafePackageSelectionEnabled", false);
                // Set before the import so it is in force for the whole operation; finally writes
                // back the saved value.
                ApplicationState.GlobalSettings.AddOrUpdateSetting("UnsafePackageSelectionEnabled", "true");

                // We need to set the GlobalMegaZarfImportMode flag to not perform online checks as we are installing a local MEGAZARF
                ApplicationState.GlobalMegazarfMode = MegazarfMode.on;

                var settings = new UserDefinedEnviromentImportConfiguration
                {
                    Filename = megaZarfPath
                };
                // Imports the package file with CancellationToken.None, so the import cannot be
                // cancelled from this method; its result supplies the manifest, the
                // BinariesIncluded flag and the SdkIds used below.
                var importConfig = await _installerEngine.ImportEnvironmentDistributionSoftwareAsync(settings, null, System.Threading.CancellationToken.None);

                var megazarfManifest = importConfig.Manifest;

                IMugenContext manifest;

                // With bundled binaries nothing is fetched from the server: the session is
                // disconnected and the package manifest is joined with the local recorder only.
                if (importConfig.BinariesIncluded)
                {
                    disconnectFromServer();

                    manifest = ((InstallerEngine)_installerEngine).Recorder.Join(megazarfManifest);
                }
                else
                {
                    // Relocated to a method level variable so it can be referenced multiple times.
                    Func<IList<IRelease>, IEnvironmentContext, string> createErrorListForUnavailablePackages = (list, context) =>
                    {
                        // Lists each release not found by Id in the given context as a "Family -
                        // Version" line; e.g. if family X at version 2.1 is absent the result is
                        // "X - 2.1" plus a newline, and an empty string means all were found.
                        StringBuilder errorList = new StringBuilder();
                        foreach (var release in list)
                        {
                            IRelease packageCheck = null;
                            if (!context.Releases.TryGetById(release.Id, out packageCheck))
                            {
                                errorList.Append(release.Family.Name).Append(" - ").Append(release.Version).Append(Environment.NewLine);
                            }
                        }
                        return errorList.ToString();
                    };

                    // Only releases missing from the local cache drive the server steps below;
                    // when none are missing, the connect callback is never invoked because &&
                    // short-circuits.
                    var nonCachedReleases = _installerEngine.FindNonCachedPackages(megazarfManifest.Releases.ToList());

                    bool authenticationCompleted = false;
                    // Authentication counts as done only when there was something to fetch and
                    // connectToServerAsync returned true.
                    if (nonCachedReleases.Any() && await connectToServerAsync())
                    {
                        authenticationCompleted = true;

                        // Check if any non-cached releases don't exist on the Server.
                        if (_installerEngine.Server != null)
                        {
                            // Replaces the pieces of each non-cached release with those of its
                            // exact server match (same Id, version, family name and family Id) and
                            // collects the releases with no such match.
                            var filterResult = UpdateNetzarfReleaseDownloadUrls(nonCachedReleases, _installerEngine.ActiveContext.Releases.ToList());
                            if (filterResult.MissingReleases.Any())
                            {
                                // A strict mismatch alone does not abort: the error list re-checks
                                // by Id only against the active context, so a release present
                                // there under the same Id passes.
                                string errorList = createErrorListForUnavailablePackages(nonCachedReleases, _installerEngine.ActiveContext);
                                if (!string.IsNullOrEmpty(errorList))
                                {
                                    throw new MugenException(string.Format(Localization.InstallerViewModel_NoPermissionsToDownloadNetzarfReleases, errorList));
                                }
                            }
                        }
                    }

                    IMugenContext downloadedManifest = null;
                    if (authenticationCompleted)
                    {
                        // After authentication the package manifest is joined with the engine's
                        // active context instead of the local recorder.
                        downloadedManifest = _installerEngine.ActiveContext.Join(megazarfManifest);
                    }
                    else
                    {
                        // signed out, join the MEGAZARF manifest with the local recorder
                        disconnectFromServer();
                        // Also reached when every release was cached, since authentication was
                        // then never attempted.
                        downloadedManifest = ((InstallerEngine)_installerEngine).Recorder.Join(megazarfManifest);
                    }

                    if (!authenticationCompleted && nonCachedReleases.Any())
                    {
                        // The disconnect above has already run, so this failure leaves the session
                        // signed out; it fires when some release is uncached and
                        // connectToServerAsync returned false.
                        throw new MugenException(Localization.InstallerViewModel_UnableToContinueWithoutAuth);
                    }

                    // Generate the list of packages that do not exist in the downloaded manifest and abort/throw if any found.
                    string errorLength = createErrorListForUnavailablePackages(nonCachedReleases, downloadedManifest);
                    // Final check against the joined manifest itself: any non-cached release still
                    // absent by Id aborts with the list of missing family/version pairs.
                    if (!string.IsNullOrEmpty(errorLength))
                    {
                        throw new MugenException(string.Format(Localization.InstallerViewModel_NoPermissionsToDownloadNetzarfReleases, errorLength));
                    }

                    manifest = downloadedManifest;
                }

                // Stored on the engine before the environment is created and releases are selected
                // from it.
                _installerEngine.ServerManifest = manifest;

                // If SdkIds property is not set, just install the last release of all experience families
                // to support backwards compatibility for MEGAZARFs.
                if (importConfig.SdkIds == null || importConfig.SdkIds.Count == 0)
                {
                    // Example: with families A (two releases) and B (three), both flagged
                    // ExperienceRelease, the last release of each is installed; families not
                    // flagged are left out.
                    environment = _installerEngine.CreateEnvironment(environmentName, cleanEnvironmentRoot,
                        megazarfManifest.Families.Where(f => f.ExperienceRelease).Select(f => f.Releases.Last()));
                }
                else
                {
                    // Only releases whose Id is listed in SdkIds are installed; an Id not found
                    // among the package releases is dropped by the filter without error.
                    environment = _installerEngine.CreateEnvironment(environmentName, cleanEnvironmentRoot,
                        megazarfManifest.Releases.Where(r => importConfig.SdkIds.Contains(r.Id)));
                }

                if (environment == null)
                {
                    // A null result is reported as an invalid root or name; this throws a plain
                    // Exception, not MugenException, and environment is still null so no cleanup
                    // runs.
                    throw new Exception(Localization.InstallerModel_InvalidRootOrEnvName);
                }

                // Makes the new environment current before releases are selected on the manifest
                // families.
                _installerEngine.SetEnvironment(environment);

                // ensure installer selected the family that was requested by the user - in the MEGAZARF
                // Only do this for families in the MEGAZARF
                var orderedFamilies = manifest.Families.Where(f => megazarfManifest.Families.ContainsKey(f.Id)).OrderBy(f => f.DependencyDepth).ToList();
                // Families are the joined manifest's families whose Id is also in the package
                // manifest, sorted by ascending DependencyDepth, so selection and the error list
                // follow that order.
                var missingPackages = new List<IFamily>();
                foreach (var family in orderedFamilies)
                {
                    bool selected = false;
                    // Takes the first package release that this family references; if none does,
                    // release is null and the lookup below throws.
                    var release = megazarfManifest.Releases.FirstOrDefault(r => family.ReleaseRefs.Contains(r.Id));
                    bool found = true;
                    try
                    {
                        // Any exception, including the NullReferenceException from a null release
                        // or a failed lookup by Id in the joined manifest, marks the family as
                        // missing instead of aborting the loop.
                        family.ReleaseSelected = manifest.Releases[release.Id];
                    }
                    catch (Exception)
                    {
                        found = false;
                    }

                    if (found)
                    {
                        selected = true;
                    }

                    // A lookup that succeeded but produced null also counts as missing.
                    if (!selected || family.ReleaseSelected == null)
                    {
                        missingPackages.Add(family);
                    }
                }

                // All missing family names are reported together, one per line, only after every
                // family has been tried.
                if (missingPackages.Any())
                {
                    throw new MugenException(string.Format(Localization.Errors_SelectAllPackagesFailed,
                    string.Join(Environment.NewLine, missingPackages.Select(f => f.Name))));
                }

                // Re-reads ReleaseSelected after all families have been processed, so a family
                // whose selection is null at this point also fails, even if it passed inside the
                // loop.
                missingPackages = orderedFamilies.Where(f => f.ReleaseSelected == null).ToList();
                if (missingPackages.Any())
                {
                    throw new MugenException(string.Format(Localization.Errors_SelectAllPackagesFailed,
                        string.Join(Environment.NewLine,missingPackages.Select(f=>f.Name))));
                }

                // Before beginning perform a check for sufficient installation space
                CheckInstallationSpace(environment.GetInstallationPath());

                // Reached only after every check passed; the environment returned is already set
                // as current on the engine.
                return environment;
            }
            catch (Exception e)
            {
                // Cleanup runs only when an environment was created; a failed DeleteEnvironment is
                // logged but does not stop the directory removal or replace the original
                // exception.
                if (environment != null)
                {
                    var result = _installerEngine.DeleteEnvironment(environment);
                    if (result.ResultType != RequestResult.Result.Success)
                    {
                        Logger.Instance.Log(new InstallationEngineException(result.Message), true);
                    }

                    Utils.SafeDirectoryDelete(environment.GetInstallationPath());
                }

                // Rethrows the caught exception after cleanup; the finally block still runs
                // afterwards.
                throw e;
            }
            finally
            {
                //Restore previous setting for Unsafe Selection
                ApplicationState.GlobalMegazarfMode = MegazarfMode.off;
                // The mode is always reset to off, not to any earlier value; the unsafe setting is
                // written back as the saved bool's ToString(), and only if it was read.
                if (currentUnsafeSettingState != null)
                {
                    ApplicationState.GlobalSettings.AddOrUpdateSetting("UnsafePackageSelectionEnabled", currentUnsafeSettingState.ToString());
                }
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Checks that the given root can host a new installation (or export when exportMode is set)
        /// </summary>
        private NamingValidationResult ValidateNewExperienceLocation(string root, bool exportMode = false)
        {
            NamingValidationResult result = (NamingValidationResult)string.Empty;
            // Export mode reports a directory or file-name message, install mode a root or
            // environment-name message.
            string invalidPathMessage = exportMode
                ? Localization.InstallerModel_InvalidDirectoryOrFileName
                : Localization.InstallerModel_InvalidRootOrEnvName;

            // Checks run in a fixed order and the first failure is returned, so each later check
            // can rely on a non-missing root.
            if (Utils.IsStringMissing(root))
            {
                result.LocalizedErrorMessage = exportMode
                    ? Localization.InstallerViewModel_NewDirectoryNotProvided
                    : Localization.InstallerViewModel_NewInstallRootNotProvided;
                result.ErrorType = InstallationNamingErrorType.Root;
                return result;
            }

            // Spaces are rejected only for installs; e.g. "D:\My Envs" fails here but is accepted
            // as an export directory.
            if (root.Contains(" ") && !exportMode)
            {
                result.LocalizedErrorMessage = Localization.InstallerViewModel_NewInstallRootContainSpaces;
                result.ErrorType = InstallationNamingErrorType.Root;
                return result;
            }

            try
            {
                // DriveInfo throws ArgumentException for input it cannot read as a drive letter or
                // root, such as a UNC path; the catch below maps that to the invalid path message.
                var driveType = new DriveInfo(root).DriveType;
                if (driveType == DriveType.Network)
                {
                    result.LocalizedErrorMessage = Localization.InstallerViewModel_InstallRootCannotBeNetworkDrive;
                    result.ErrorType = InstallationNamingErrorType.Root;
                    return result;
                }

                // NoRootDirectory means the drive has no root directory; an unrooted path that
                // DriveInfo accepted is rejected through IsPathRooted.
                if (driveType == DriveType.NoRootDirectory || !Path.IsPathRooted(root))
                {
                    result.LocalizedErrorMessage = invalidPathMessage;
                    result.ErrorType = InstallationNamingErrorType.Root;
                    return result;
                }

                // A drive letter must be followed by a separator, and no other colon may appear
                bool missingSeparatorAfterDrive = root.Length >= 2 && root[1] == ':' && (root.Length < 3 || root[2] != '\\');
                // Examples: "C:" and "C:/envs" fail the separator test since index 2 is missing or
                // not a backslash; "C:\a:b" fails because its last colon is at index 4, beyond 1.
                if (missingSeparatorAfterDrive || root.LastIndexOf(':') > 1)
                {
                    result.LocalizedErrorMessage = invalidPathMessage;
                    result.ErrorType = InstallationNamingErrorType.Name;
                    return result;
                }
            }
            catch (ArgumentException)
            {
                result.LocalizedErrorMessage = invalidPathMessage;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }

            return (NamingValidationResult)string.Empty;
        }

        /// <summary>
        /// Checks that the given root and name form a valid location for a new installation (or export when exportMode is set)
        /// </summary>
        private NamingValidationResult ValidateNewExperienceNaming(string root, string name, bool exportMode = false)
        {
            // Reuses the location checks first and returns their failure as is, so a root error
            // hides any name error.
            NamingValidationResult result = ValidateNewExperienceLocation(root, exportMode);
            if (!string.IsNullOrEmpty(result.LocalizedErrorMessage))
            {
                return result;
            }

            string invalidNameMessage = exportMode
                ? Localization.InstallerModel_InvalidName
                : Localization.InstallerModel_InvalidEnvironmentName;

            if (Utils.IsStringMissing(name))
            {
                result.LocalizedErrorMessage = invalidNameMessage;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }

            // Every IsValidEnvironmentName failure is reported with the "contains spaces" message,
            // whatever the cause.
            if (!Utils.IsValidEnvironmentName(name))
            {
                result.LocalizedErrorMessage = Localization.InstallerViewModel_NewEnvironmentNameContainSpaces;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }

            string targetDir;
            try
            {
                // Path.Combine can throw ArgumentException for characters it rejects in either
                // part; that is reported as a result rather than thrown.
                targetDir = Path.Combine(root, name);
            }
            catch (ArgumentException)
            {
                result.LocalizedErrorMessage = Localization.InstallerModel_InvalidRootOrEnvName;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }

            if (!Utils.IsEnvironmentPathValid(root, name, false))
            {
                result.LocalizedErrorMessage = Localization.InstallerViewModel_NewInstallNamingNotValid;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }

            // Length is measured on the combined path, e.g. "C:\" plus "abc" gives "C:\abc" with 6
            // characters, inside the allowed 4 to 255.
            if (targetDir.Length < 4 || targetDir.Length > 255)
            {
                result.LocalizedErrorMessage = Localization.InstallerModel_PathTooLongOrTooShort;
                result.ErrorType = InstallationNamingErrorType.Root;
                return result;
            }

            // Forward slashes become backslashes before the backslash-based checks below; the
            // length is unchanged.
            targetDir = targetDir.Replace("/", "\\");

            if (!Utils.IsFilenameValid(name))
            {
                result.LocalizedErrorMessage = invalidNameMessage;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }

            try
            {
                // These two checks are skipped in export mode, so an export may target an existing
                // folder.
                if (!exportMode)
                {
                    if (Directory.Exists(targetDir))
                    {
                        result.LocalizedErrorMessage = Localization.InstallerViewModel_NewInstallEnvAlreadyExist;
                        result.ErrorType = InstallationNamingErrorType.Name;
                        return result;
                    }

                    var environments = _installerEngine.GetEnvironments;
                    // GetEnvironments may be null, which skips the check; the target is rejected
                    // when IsSubPathOf holds for any environment's installation path.
                    if (environments != null && environments.Any(env => targetDir.IsSubPathOf(env.GetInstallationPath())))
                    {
                        result.LocalizedErrorMessage = Localization.InstallerModel_InvalidRootSubDirOfExistingEnv;
                        result.ErrorType = InstallationNamingErrorType.Root;
                        return result;
                    }
                }

                // The directory part of the path with a trailing separator must be the path itself
                var targetDirWithSeparator = targetDir.EndsWith("\\", StringComparison.CurrentCulture) ? targetDir : targetDir + "\\";
                // Example: "C:\envs\new" becomes "C:\envs\new\", whose directory part is
                // "C:\envs\new" again, so it passes; a target that GetDirectoryName returns
                // altered or empty is rejected.
                var directoryName = Path.GetDirectoryName(targetDirWithSeparator);
                if (string.IsNullOrEmpty(directoryName) || !directoryName.Equals(targetDir, StringComparison.CurrentCulture))
                {
                    result.LocalizedErrorMessage = Localization.InstallerModel_InvalidRootOrEnvName;
                    result.ErrorType = InstallationNamingErrorType.Name;
                    return result;
                }
            }
            catch (ArgumentNullException)
            {
                // ArgumentNullException is caught before ArgumentException because it derives from
                // it; C# rejects the reverse order.
                result.LocalizedErrorMessage = Localization.InstallerModel_InvalidRootOrEnvName;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }
            catch (System.Security.SecurityException)
            {
                result.LocalizedErrorMessage = Localization.InstallerViewModel_NewInstallNamingNotValid;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }
            catch (ArgumentException)
            {
                result.LocalizedErrorMessage = Localization.InstallerViewModel_NewInstallNamingNotValid;
                result.ErrorType = InstallationNamingErrorType.Name;
                return result;
            }
            catch (PathTooLongException)
            {
                // PathTooLongException maps to the same length message as the 4-to-255 check.
                result.LocalizedErrorMessage = Localization.InstallerModel_PathTooLongOrTooShort;
                result.ErrorType = InstallationNamingErrorType.Root;
                return result;
            }

            // Success is marked by an empty message and ErrorType None.
            result.LocalizedErrorMessage = string.Empty;
            result.ErrorType = InstallationNamingErrorType.None;
            return result;
        }

        // This class represents the result of UpdateNetzarfReleaseDownloadUrls. Its main purpose is to facilitate
        // an explicit return of the results (updated / missing releases lists) rather than just updating the releases
        // via a pass-by-reference call that simply modifies the input parameters.
        private class NetzarfReleaseUpdateResult
        {
            public IList<IRelease> UpdatedReleases { get; set; }
            public IList<IRelease> MissingReleases { get; set; }
        }

        /// <summary>
        /// Updates the download url for each release in the first parameter (netzarfReleases) to the
        /// download url present in the matching release (based on Id, Version, and Family Name).  If no matching
        /// release is found, the release is added to a secondary list (MissingReleases).
        /// </summary>
        /// <param name="netzarfReleases">The list of releases from the Zarf manifest.</param>
        /// <param name="manifestReleases">The list of releases from the server manifest.</param>
        /// <remarks><paramref name="netzarfReleases"/> will be modified to update the download url, if a matching release can be
        /// found for the version and family name.</remarks>
        /// <returns><see cref="NetzarfReleaseUpdateResult"/> - Contains a list of updated and releases and a list of un-updated (missing) releases (from the input parameter).</returns>
        private NetzarfReleaseUpdateResult UpdateNetzarfReleaseDownloadUrls(IList<IRelease> netzarfReleases, IList<IRelease> manifestReleases)
        {
            NetzarfReleaseUpdateResult result = new NetzarfReleaseUpdateResult();
            result.UpdatedReleases = new List<IRelease>();
            result.MissingReleases = new List<IRelease>();

            // With no server releases every input release is listed as missing and no pieces
            // change.
            if (manifestReleases == null || !manifestReleases.Any())
            {
                result.MissingReleases.AddRange(netzarfReleases);
                return result;
            }

            // A null or empty input yields two empty lists.
            if (netzarfReleases != null && netzarfReleases.Any())
            {
                foreach (var nonCachedRelease in netzarfReleases)
                {
                    // A match needs equal Version, family Name, release Id and family Id, with
                    // both families non-null; the first match is taken.
                    var manifestRelease = manifestReleases.Where(r =>
                            r.Version.Equals(nonCachedRelease.Version) &&
                            r.Family != null &&
                            nonCachedRelease.Family != null &&
                            r.Family.Name.Equals(nonCachedRelease.Family.Name) &&
                            (r.Id.Equals(nonCachedRelease.Id) && r.Family.Id.Equals(nonCachedRelease.Family.Id)))
                        .FirstOrDefault();

                    if (manifestRelease == null)
                    {
                        result.MissingReleases.Add(nonCachedRelease);
                    }
                    else
                    {
                        // Update the download URI, hash, and size in the Zarf manifest to match the server manifest; this is required to
                        // ensure that the correct package is downloaded from the server rather than the Zarf bundled package.
                        nonCachedRelease.Pieces = new List<IFile>();
                        // The release gets a new piece list filled with the server release's
                        // pieces, so its old pieces are dropped rather than merged.
                        manifestRelease.Pieces.ForEach(p => nonCachedRelease.Pieces.Add(p));
                        result.UpdatedReleases.Add(nonCachedRelease);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when at least one piece URL of the given releases has a host other than the
        /// server's manifest URL host, and outputs those hosts once each, in lower case.
        /// </summary>
        private bool ValidateHostNamesMatch(IList<IRelease> nonCachedReleases, IServerInfo server, out List<string> fileHostnames)
        {
            bool hostsDoNotMatch = false;

            Uri manifestUrl = null;
            String serverHostFromManifest = null;
            if (server.TryGetUrl(MANIFEST_URL, out manifestUrl))
            {
                serverHostFromManifest = manifestUrl.Host;
            }

            // Without a manifest host nothing can be compared, so the method throws instead of
            // returning a result.
            if (string.IsNullOrEmpty(serverHostFromManifest))
            {
                throw new InstallationEngineException(Localization.InstallerModel_DownloaderCancelledAuthRequired);
            }

            List<string> hostnames = new List<string>();

            nonCachedReleases.ForEach(r =>
            {
                r.Pieces.ForEach(p =>
                {
                    // new Uri throws UriFormatException for a relative or malformed piece URL, and
                    // that exception leaves this method.
                    var uri = new Uri(p.Url);
                    var hostname = uri.Host.ToLowerInvariant();
                    // Example: manifest host "hostA" with piece hosts "HOSTA" and "HostB" records
                    // only "hostb" and returns true.
                    if (!serverHostFromManifest.Equals(hostname, StringComparison.InvariantCultureIgnoreCase))
                    {
                        hostsDoNotMatch = true;
                        if (!hostnames.Contains(hostname))
                        {
                            hostnames.Add(hostname);
                        }
                    }
                });
            });

            fileHostnames = hostnames;
            return hostsDoNotMatch;
        }

        /// <summary>
        /// Throws MugenException when the drives involved lack room and returns normally otherwise;
        /// whether cache and environment share a drive decides how the requirements are summed.
        /// </summary>
        private void CheckInstallationSpace(string installLocation)
        {
            bool sufficientSpaceCheck = false;
            bool pathCachePathMatch = false;
            var spaceRequired = new InstallationSpaceRequirements();
            ulong environmentAvailableSpace = 0;
            ulong cacheAvailableSpace = 0;
            ulong userTempAvailableSpace = 0;
            bool driveErrored = false;
            bool userTempInsufficientSpace = false;
            try
            {
                // Drive roots, not full paths, are compared, so an install under C:\envs and a
                // cache under C:\cache count as one drive.
                var driveString = Directory.GetDirectoryRoot(installLocation);
                var cacheDriveString = Directory.GetDirectoryRoot(_installerEngine.CurrentCacheLocation);

                //Check if they are the same path
                if (driveString.Equals(cacheDriveString, StringComparison.InvariantCultureIgnoreCase))
                {
                    pathCachePathMatch = true;
                }

                DriveInfo drive = new DriveInfo(driveString);

                spaceRequired = _installerEngine.GetSpaceRequired();
                environmentAvailableSpace = (ulong)drive.AvailableFreeSpace;
                if (pathCachePathMatch)
                {
                    // Same drive: one total must fit, e.g. environment 10 GB + cache 4 GB +
                    // minimal temp 1 GB needs 15 GB free.
                    sufficientSpaceCheck = environmentAvailableSpace >= (spaceRequired.EnvironmentSpace + spaceRequired.CacheSpace + spaceRequired.MinimalEnvironmentTempSpace);
                }
                else
                {
                    DriveInfo cacheDrive = new DriveInfo(cacheDriveString);
                    cacheAvailableSpace = (ulong)cacheDrive.AvailableFreeSpace;
                    // Separate drives: the same numbers need 11 GB free on the environment drive
                    // and 4 GB on the cache drive.
                    sufficientSpaceCheck = environmentAvailableSpace >= (spaceRequired.EnvironmentSpace + spaceRequired.MinimalEnvironmentTempSpace) && cacheAvailableSpace >= spaceRequired.CacheSpace;
                }


                // The user temp drive is checked only when a minimum is set, and its need is not
                // added to the sums above even if it shares a drive.
                if (spaceRequired.MinimalUserTempSpace > 0)
                {
                    DriveInfo userTempDrive = new DriveInfo(Path.GetTempPath());
                    userTempAvailableSpace = (ulong)userTempDrive.AvailableFreeSpace;
                    userTempInsufficientSpace = userTempAvailableSpace < spaceRequired.MinimalUserTempSpace;
                }
            }
            catch (ArgumentException)
            {
                // ArgumentException or DriveNotFoundException from any drive lookup is reported as
                // a removed drive, naming the install location.
                driveErrored = true;
            }
            catch (DriveNotFoundException)
            {
                driveErrored = true;
            }

            // Errors are raised in a fixed priority: drive error, then user temp space, then
            // environment and cache space.
            if (driveErrored)
            {
                throw new MugenException(string.Format(Cyletec.NDI.InstallerModel.Localization.InstallerViewModel_DriveRemoved, installLocation));
            }

            if (userTempInsufficientSpace)
            {
                throw new MugenException(string.Format(Cyletec.NDI.InstallerModel.Localization.InstallerViewModel_NoUserTempSpaceError,
                    Path.GetTempPath(), Utils.SizeConverter(spaceRequired.MinimalUserTempSpace),
                    Utils.SizeConverter(userTempAvailableSpace)));
            }

            if (!sufficientSpaceCheck)
            {
                // The message mirrors the sum tested above: one combined need for a shared drive,
                // separate environment and cache needs otherwise.
                if (pathCachePathMatch)
                {
                    throw new MugenException(string.Format(Cyletec.NDI.InstallerModel.Localization.InstallerViewModel_NoSpaceError,
                        Utils.SizeConverter(spaceRequired.EnvironmentSpace+spaceRequired.CacheSpace+spaceRequired.MinimalEnvironmentTempSpace),
                    Utils.SizeConverter(environmentAvailableSpace)));
                }
                else
                {
                    throw new MugenException(string.Format(Cyletec.NDI.InstallerModel.Localization.InstallerViewModel_NoSpaceErrorWithCache,
                        // Space needed
                        Utils.SizeConverter(spaceRequired.EnvironmentSpace+spaceRequired.MinimalEnvironmentTempSpace),
                        // Space Available
                        Utils.SizeConverter(environmentAvailableSpace),
                        // Cache Space Needed
                        Utils.SizeConverter(spaceRequired.CacheSpace),
                        // Cache Space Available
                        Utils.SizeConverter(cacheAvailableSpace)));
                }
            }
        }
        #endregion
    }
}
