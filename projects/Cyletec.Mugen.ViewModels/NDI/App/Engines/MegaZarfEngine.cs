/*
 * Imports an environment from a packaged file. ImportEnvironmentAsync validates the target root
 * and name, starts a session on the file's URI and builds an installer engine.
 * CreateEnvironmentAndConfigureReleasesForMegaZarfInstallation then creates the environment and
 * selects one release per family. ImportEnvironmentAsync stores both in the shared installer state
 * and installs through the given viewer or directly. Both methods change MegazarfMode and the
 * unsafe-selection setting, then set the mode back to None and restore the setting in finally
 * blocks; on failure they delete the partly created environment and its folder before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.NDI.App.Utilities;
using Cyletec.NDI.Common;
using Cyletec.NDI.Utilities;
using System.IO;
using System.Collections;
using Unity;
using Cyletec.NDI.Infrastructure;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.Utilities.Extensions;
using static Cyletec.Mugen.InstallerEngine;
using Newtonsoft.Json;

namespace Cyletec.NDI.App.Engines
{
    public class MegaZarfEngine : IMegaZarfEngine
    {
        #region Private Fields

        private IInstallerState _installerState;

        private readonly IApplicationContext _applicationState;
        private readonly ICacheManager _cacheManager;
        private readonly IMessageDispatcher _messageDispatcher;
        private readonly IEnvironmentService _environmentService;
        private readonly IUnityContainer _services;
        private readonly IRecorder _recorder;
        private readonly IPopupManager _popupManager;

        /// <summary>
        /// Holds IsUnsafe as it was when the import began, so the finally block can restore it; it
        /// stays null until an import starts.
        /// </summary>
        private bool? _currentUnsafeSettingState;
        /// <summary>
        /// Set only while ImportEnvironmentAsync runs; both the catch and the finally blocks end it
        /// and clear it.
        /// </summary>
        private MegaZarfSession _session;

        #endregion Private Fields

        #region Public Constructors

        public MegaZarfEngine(IApplicationContext applicationState, ICacheManager cacheManager, IInstallerState installerState, IMessageDispatcher messageDispatcher, IEnvironmentService environmentService, IUnityContainer services, IRecorder recorder, IPopupManager popupManager)
        {
            _applicationState = applicationState;
            _cacheManager = cacheManager;
            _installerState = installerState;
            _messageDispatcher = messageDispatcher;
            _environmentService = environmentService;
            _services = services;
            _recorder = recorder;
            _popupManager = popupManager;
        }

        #endregion Public Constructors

        #region Public Methods

        public async Task ImportEnvironmentAsync(string megaZarfFile, string environmentInstallRoot, string environmentName, IInstallationViewer installationViewer = null)
        {
            // Any naming or location error aborts the import before anything is created. The
            // message is filled with the root and the name combined into one path.
            if (UpdateEnvironmentNamingErrors(environmentInstallRoot, environmentName))
                throw new Exception(string.Format(Localization.Cmd2_EnvMgr_AlreadyEnvironment_Error, Path.Combine(environmentInstallRoot, environmentName)));

            // Captured before the session or engine can change IsUnsafe.
            _currentUnsafeSettingState = _applicationState.IsUnsafe;

            var busyPopup = new BusyPopup
            {
                Title = Localization.InstallerViewModel_UnpackingMegaZarf
            };

            IEnvironmentInfo environment = null;
            try
            {
                _popupManager.Show(busyPopup);
                _session = _services.Resolve<MegaZarfSession>();

                // The file path is turned into a URI; a relative path makes new Uri throw
                // UriFormatException, which reaches the catch below while environment is still
                // null.
                var config = new ServerConfiguration { Uri = new Uri(megaZarfFile) };
                await _session.StartAsync(config, null, null);

                var engine = _session.CreateInstallerEngine();

                // If creation throws, the callee cleans up after itself, so environment stays null
                // here and the catch skips deleting it.
                environment = CreateEnvironmentAndConfigureReleasesForMegaZarfInstallation(engine, _session.ImportConfig, environmentInstallRoot, environmentName);

                _installerState.SelectedEnvironmentInstance = environment;
                _installerState.InstallerEngine = engine;
                // Dependency validation is switched off on the engine before the install runs.
                _installerState.InstallerEngine.RequireDependencyValidation = false;

                busyPopup.Close();
                if (installationViewer != null)
                {
                    busyPopup.Close();
                    await installationViewer.GoAsync();
                }
                else
                {
                    await engine.RunAsync(false);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Log(e, true);
                if (environment != null)
                {
                    // Blocks on the asynchronous delete before removing the folder, so the
                    // environment record is gone before its files are.
                    _environmentService.DeleteEnvironmentAsync(environment).Wait();
                    FileSystemUtils.SafeDirectoryDelete(environment.GetInstallationPath());
                }
                _session?.End();
                _session = null;
                throw e;
            }
            finally
            {
                busyPopup.Close();
                // Sets the mode to None whatever it was before, rather than restoring an earlier
                // value.
                _applicationState.MegazarfMode = MegazarfMode.None;
                if (_currentUnsafeSettingState.HasValue) _applicationState.IsUnsafe = (bool)_currentUnsafeSettingState;

                // The catch has already ended and cleared the session on failure, so the
                // null-conditional call does nothing the second time.
                _session?.End();
                _session = null;
            }
        }

        /// <summary>
        /// Makes the new environment from the import configuration and selects one release in every
        /// family, in install order. It throws MugenException naming the failing families, after
        /// deleting whatever was created.
        /// </summary>
        public IEnvironmentInfo CreateEnvironmentAndConfigureReleasesForMegaZarfInstallation(IInstallerEngine installerEngine
                , FileEnvironmentImportConfiguration importConfig
                , string environmentRoot
                , string environmentName)
        {
            bool? originalUnsafeSetting = null;

            IEnvironmentInfo environment = null;

            try
            {
                // Unify the environment directory
                string rootEnv = Path.GetFullPath(environmentRoot);

                // save original setting
                originalUnsafeSetting = _applicationState.Settings.GetSettingValue<bool>("UnsafePackageSelectionEnabled");

                _applicationState.Settings.AddOrUpdateSetting("UnsafePackageSelectionEnabled", "true");

                _applicationState.MegazarfMode = MegazarfMode.Active;

                var manifest = importConfig.Manifest;

                // When an override is not allowed, the given value must equal the configured one,
                // ignoring case. Example: configured location "C:\Envs" accepts "c:\envs" but
                // rejects "D:\Envs". The raw environmentRoot is compared, not the full path in
                // rootEnv.
                if ((importConfig.AllowLocationOverride == false
                        && !importConfig.EnvironmentLocation.Equals(environmentRoot, StringComparison.InvariantCultureIgnoreCase))
                    || (importConfig.AllowNameOverride == false
                        && !importConfig.EnvironmentName.Equals(environmentName, StringComparison.InvariantCultureIgnoreCase)))

                    throw new MugenException(Localization.InstallerModel_InvalidRootOrEnvName);

                // With no SDK ids configured, each SDK family contributes the last release in its
                // Releases sequence; Last throws on a family with no releases.
                if (importConfig.SdkIds == null || importConfig.SdkIds.Count == 0)
                {
                    // Auto-select sdk by passing the family of releases
                    environment = installerEngine.CreateEnvironment(environmentName, rootEnv,
                            manifest.Families.Where(f => f.IsSDK).Select(f => f.Releases.Last()));
                }
                else
                {
                    environment = installerEngine.CreateEnvironment(environmentName, rootEnv,
                            manifest.Releases.Where(r => importConfig.SdkIds.Contains(r.Id)));
                }

                if (environment == null)
                    throw new Exception(Localization.InstallerModel_InvalidRootOrEnvName);

                installerEngine.SetEnvironment(environment);

                // Read only after SetEnvironment, so the releases come from the engine's context
                // for this environment.
                IList<IRelease> cleanReleases = installerEngine.ActiveContext.Releases.ToList();

                // Apply InstallOrder to SelectedPackages
                cleanReleases = InstallerEngine.OrderReleasesForInstallation(cleanReleases);

                var incompatibleFamilies = new List<IFamily>();

                // Setting ReleaseSelected may throw, or leave the value null. Either case marks
                // the family incompatible, and the loop gathers them all before throwing. Example:
                // if families A and B fail, the error lists "A" and "B" on separate lines.
                foreach (IRelease release in cleanReleases)
                {
                    bool environmentIsCompatible = false;
                    var ok = true;
                    try
                    {
                        release.Family.ReleaseSelected = release;
                    }
                    catch (Exception)
                    {
                        ok = false;
                    }
                    if (ok)
                    {
                        environmentIsCompatible = true;
                    }
                    if (environmentIsCompatible == false || release.Family.ReleaseSelected == null)
                    {
                        incompatibleFamilies.Add(release.Family);
                    }
                }

                if (incompatibleFamilies.Any())
                    throw new MugenException(string.Format(
                        Localization.Errors_SelectAllPackagesFailed,
                        string.Join(Environment.NewLine, incompatibleFamilies.Select(f => f.Name))));

                // Rechecks every family once the loop is over, so a family left with no selection
                // at the end is reported even if its selection was set during the loop.
                incompatibleFamilies =
                    cleanReleases.Select(r => r.Family).Where(f => f.ReleaseSelected == null).ToList();

                if (incompatibleFamilies.Any())
                    throw new MugenException(string.Format(
                        Localization.Errors_SelectAllPackagesFailed,
                        string.Join(Environment.NewLine, incompatibleFamilies.Select(f => f.Name))));

                return environment;
            }
            catch (Exception e)
            {
                if (environment != null)
                {
                    // The environment is deleted through the service only when the recorder lists
                    // its id; its folder is deleted in every case.
                    if (_recorder.Environments.FirstOrDefault(e2 => e2.Id == environment.Id) != null)
                        _environmentService.DeleteEnvironmentAsync(environment).Wait();

                    FileSystemUtils.SafeDirectoryDelete(environment.GetInstallationPath());
                }
                throw e;
            }
            finally
            {
                // Runs on success too, so the mode is already None when ImportEnvironmentAsync
                // starts the install.
                _applicationState.MegazarfMode = MegazarfMode.None;
                // revert setting
                if (originalUnsafeSetting != null)
                {
                    _applicationState.Settings.AddOrUpdateSetting("UnsafePackageSelectionEnabled", originalUnsafeSetting.ToString());
                }

            }
        }

        /// <summary>
        /// Returns true for a blank root, for a root that Path.GetFullPath cannot resolve, or for
        /// an error reported by the service's name or location check.
        /// </summary>
        private bool UpdateEnvironmentNamingErrors(string environmentInstallRoot, string environmentName)
        {
            var folderErrorMessage = string.Empty;
            var envNameErrorMessage = string.Empty;
            var hasErrors = false;
            if (string.IsNullOrWhiteSpace(environmentInstallRoot))
            {
                hasErrors = true;
                folderErrorMessage = string.Empty;
                envNameErrorMessage = Localization.InstallerModel_InvalidRootOrEnvName;
                return hasErrors;
            }

            var fullEnvRoot = string.Empty;
            try
            {
                // The listed exceptions are swallowed and leave fullEnvRoot empty, which the next
                // check reports as an error.
                fullEnvRoot = Path.GetFullPath(environmentInstallRoot);
            }
            catch (ArgumentException) { }
            catch (NotSupportedException) { }
            catch (PathTooLongException) { }
            catch (System.Security.SecurityException) { }

            if (string.IsNullOrEmpty(fullEnvRoot))
            {
                hasErrors = true;
                envNameErrorMessage = Localization.InstallerModel_InvalidRootOrEnvName;
                return hasErrors;
            }

            // Blocks on both service calls through Result, since this method is synchronous.
            var envNameErrorResult = _environmentService.ValidateNewEnvironmentNamingAsync(fullEnvRoot, environmentName).Result;
            var envLocationErrorResult = _environmentService.ValidateNewEnvironmentLocationAsync(fullEnvRoot).Result;

            hasErrors = false;
            folderErrorMessage = string.Empty;
            envNameErrorMessage = string.Empty;
            // The naming result takes priority; the location result is only looked at when naming
            // reports no error.
            if (envNameErrorResult.ErrorType != InstallationNamingErrorType.None)
            {
                hasErrors = true;

                if (envNameErrorResult.ErrorType == InstallationNamingErrorType.Name)
                {
                    folderErrorMessage = string.Empty;
                    envNameErrorMessage = envNameErrorResult.LocalizedErrorMessage;
                }
                else
                {
                    folderErrorMessage = string.Empty;
                    envNameErrorMessage = envNameErrorResult.LocalizedErrorMessage;
                }
            }
            else if (envLocationErrorResult.ErrorType != InstallationNamingErrorType.None)
            {
                hasErrors = true;

                if (envLocationErrorResult.ErrorType == InstallationNamingErrorType.Name)
                {
                    folderErrorMessage = string.Empty;
                    envNameErrorMessage = envLocationErrorResult.LocalizedErrorMessage;
                }
                else
                {
                    folderErrorMessage = string.Empty;
                    envNameErrorMessage = envLocationErrorResult.LocalizedErrorMessage;
                }
            }

            return hasErrors;
        }
        #endregion Public Methods
    }
}
