using Unity;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities;
using Cyletec.NDI.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Provides recorder service extensions.
    /// </summary>
    public class RecorderService : IRecorderService
    {
        private readonly IRecorder _recorder;
        /// <summary>
        /// The lock is static, so every instance shares it even though _settingPath belongs to each
        /// instance.
        /// </summary>
        private static readonly object SettingPathLock = new object();
        private const string CyletecSDKEnvVariable = "CYLETEC_SDK_ROOT";

        private string _settingPath;

        /// <summary>
        /// Constructor for RecorderService.
        /// </summary>
        public RecorderService(IRecorder recorder)
        {
            Argument.ValidateNotNull(() => recorder);
            _recorder = recorder;
        }

        /// <summary>
        /// Sets a default environment for a specified platform.
        /// </summary>
        public void SetDefaultEnvironment(IPlatform platform, IEnvironmentInfo environment)
        {
            Argument.ValidateNotNull(() => platform);
            Argument.ValidateNotNull(() => environment);

            // Make sure the environment supports the platform
            if (environment.Sdks.SelectMany(sdk => sdk.PlatformRefs).All(pId => pId != platform.Id))
            {
                throw new RecorderException(string.Format(Localization.Errors_EnvironmentNotOnPlatform, environment.Name, platform.Name));
            }

            if (environment.IsDocumentation())
            {
                throw new RecorderException(Localization.Errors_CannotSetDefaultOnDocumentation);
            }

            // For NX platforms, also set the CYLETEC_SDK_ROOT environment variable as a side-effect.
            if (platform.IsNX())
            {
                string existingPath;
                lock (SettingPathLock)
                {
                    // While a background update is running, _settingPath holds the value being
                    // written, and that value is used instead of a fresh read of the variable.
                    existingPath = string.IsNullOrEmpty(_settingPath) ? Environment.GetEnvironmentVariable(CyletecSDKEnvVariable) : _settingPath;
                }
                string newPath = environment.GetCyletecSDKPath();
                if (existingPath != newPath)
                {
                    // Setting a User-level variable can block for a long time, so it runs off the
                    // calling thread. The default environment is recorded below before the write
                    // finishes.
                    // The new path is published before the write starts and cleared afterwards,
                    // so reads taken during the write see the value being written.
                    lock (SettingPathLock) { _settingPath = newPath; }
                    Task.Run(() =>
                    {
                        Environment.SetEnvironmentVariable(CyletecSDKEnvVariable, newPath, EnvironmentVariableTarget.Process);
                        Environment.SetEnvironmentVariable(CyletecSDKEnvVariable, newPath, EnvironmentVariableTarget.User);
                        lock (SettingPathLock) { if (_settingPath == newPath) { _settingPath = null; } }
                    });
                }
            }

            var defaultEnvi = new DefaultEnvironment()
            {
                PlatformId = platform.Id,
                EnvironmentId = environment.Id
            };

            _recorder.AddDefaultEnvironment(defaultEnvi);
        }

        /// <summary>
        /// Clears the default environment for a specified platform.
        /// </summary>
        public void ClearDefaultEnvironment(IPlatform platform)
        {
            Argument.ValidateNotNull(() => platform);

            if (platform.IsNX())
            {
                // Both the Process and the User copies are removed so that the next
                // synchronisation does not set the default again.
                Environment.SetEnvironmentVariable(CyletecSDKEnvVariable, null, EnvironmentVariableTarget.Process);
                Environment.SetEnvironmentVariable(CyletecSDKEnvVariable, null, EnvironmentVariableTarget.User);
            }

            _recorder.RemoveDefaultEnvironment(platform.Id);
        }

        /// <summary>
        /// Tries to get the default environment for a specified platform.
        /// </summary>
        public bool TryGetDefaultEnvironment(IPlatform platform, out IEnvironmentInfo environment)
        {
            Argument.ValidateNotNull(() => platform);

            if (!HasDefaultEnvironment(platform))
            {
                environment = null;
                return false;
            }

            // HasDefaultEnvironment has already confirmed that this key exists.
            Guid envId = _recorder.DefaultEnvironments[platform.Id].EnvironmentId;

            if (_recorder.Environments.ContainsKey(envId))
            {
                environment = _recorder.Environments[envId];
                return true;
            }

            environment = null;
            return false;
        }

        /// <summary>
        /// Indicates whether a default environment is set for the specified platform.
        /// </summary>
        public bool HasDefaultEnvironment(IPlatform platform)
        {
            Argument.ValidateNotNull(() => platform);

            // Every lookup first aligns the recorded NX default with the User variable, which can
            // set or clear a default as a side effect.
            SynchronizeNXDefaultEnvironments();

            // Check default environments
            if (_recorder.DefaultEnvironments.ContainsKey(platform.Id))
            {
                Guid envId = _recorder.DefaultEnvironments[platform.Id].EnvironmentId;
                if (_recorder.Environments.ContainsKey(envId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the default environment.
        /// </summary>
        public IEnvironmentInfo GetDefaultEnvironment(string platformName)
        {
            if (string.IsNullOrEmpty(platformName))
            {
                throw new ArgumentNullException("platformName");
            }

            var platform = _recorder.Platforms.GetByName(platformName);

            if (platform == null)
            {
                // An unknown platform name raises an ArgumentException, which differs from the
                // ArgumentNullException used for an empty name.
                throw new ArgumentException("platformName");
            }

            return this.GetDefaultEnvironment(platform);
        }

        /// <summary>
        /// Gets the default environment.
        /// </summary>
        public IEnvironmentInfo GetDefaultEnvironment(IPlatform platform)
        {
            Argument.ValidateNotNull(() => platform);

            if (!HasDefaultEnvironment(platform))
            {
                throw new RecorderException(string.Format(Localization.Errors_NoDefaultEnvironmentForPlatform, platform.Id));
            }

            Guid envId = _recorder.DefaultEnvironments[platform.Id].EnvironmentId;

            return _recorder.Environments[envId];
        }

        public bool IsNDIComponentInstalled(string componentFamilyName, string componentVersion)
        {
            if (string.IsNullOrEmpty(componentFamilyName))
            {
                throw new ArgumentNullException("componentFamilyName");
            }

            if (string.IsNullOrEmpty(componentVersion))
            {
                throw new ArgumentNullException("componentVersion");
            }

            // This compares the family name and version with exact, case-sensitive string
            // equality.
            return _recorder.Releases.Any(r => r.Family != null && r.Family.IsNDIComponent() && r.Family.Name.Equals(componentFamilyName)
                && r.Version.Equals(componentVersion));
        }

        public bool IsNDIComponentInstalled(Guid componentId)
        {
            // Releases without a family are skipped here, unlike the name-based overload.
            return _recorder.Releases.Any(r => r.Family != null && r.Family.IsNDIComponent() && r.Id.Equals(componentId));
        }

        /// <summary>
        /// The default settings may be changed externally via the "nndev env [--global] set" command or
        /// by a system setting change.
        ///
        /// We need to synchronize and update Mugen state whenever the default settings changes.
        /// </summary>
        private void SynchronizeNXDefaultEnvironments()
        {
            var nxPlatform = _recorder.Platforms.FirstOrDefault(p => p.IsNX());
            if (nxPlatform == null)
            {
                return;
            }

            // Only the User value (or a User write still in progress) is read, so a change made
            // only at the Process level does not count here.
            string rootEnv;
            lock (SettingPathLock)
            {
                rootEnv = string.IsNullOrEmpty(_settingPath) ? Environment.GetEnvironmentVariable(CyletecSDKEnvVariable, EnvironmentVariableTarget.User) : _settingPath;
            }
            DefaultEnvironment envInfo;

            _recorder.DefaultEnvironments.TryGetById(nxPlatform.Id, out envInfo);

            // If the variable was removed outside the tool, the recorded default is cleared to
            // match.
            if (string.IsNullOrEmpty(rootEnv) && envInfo != null)
            {
                ClearDefaultEnvironment(nxPlatform);
            }
            else if (!string.IsNullOrEmpty(rootEnv) && envInfo == null)
            {
                // The environment is matched by an exact string comparison of paths, so
                // differences in case or a trailing separator prevent a match.
                var envi = _recorder.Environments.FirstOrDefault(e => e.GetCyletecSDKPath() == rootEnv // Check nx platform folder path
                    && e.Sdks.Any(sdk => sdk.Platforms.Any(p => p.IsNX()))); // Check environment has NX SDK

                if (envi != null)
                {
                    SetDefaultEnvironment(nxPlatform, envi);
                }
            }
            else if (!string.IsNullOrEmpty(rootEnv) && envInfo != null)
            {
                // A stale default whose environment no longer exists is treated as not matching.
                var envi = _recorder.Environments.ContainsKey(envInfo.EnvironmentId) ? _recorder.Environments[envInfo.EnvironmentId] : null;
                if (envi == null || rootEnv != envi.GetCyletecSDKPath())
                {
                    envi = _recorder.Environments.FirstOrDefault(e => e.GetCyletecSDKPath() == rootEnv //  Check nx platform folder path
                        && e.Sdks.Any(sdk => sdk.Platforms.Any(p => p.IsNX()))); // Check environment has NX SDK

                    // If no environment matches the new path, the old default is kept even though
                    // it no longer matches the variable.
                    if (envi != null)
                    {
                        SetDefaultEnvironment(nxPlatform, envi);
                    }
                }
            }
        }

        public bool IsInstalled(IRelease release, IEnvironmentInfo environment)
        {
            return _recorder.IsInstalled(release, environment);
        }

        public bool IsInstalled(string familyName, string releaseVersion, string environmentPath)
        {
            // The environment is found by an exact comparison with the expanded installation path;
            // if none matches, the result is false.
            var env = _recorder.Environments.FirstOrDefault(e => e.GetInstallationPath() == environmentPath);
            if (env == null)
            {
                return false;
            }

            return IsInstalled(familyName, releaseVersion, env);
        }

        public bool IsInstalled(string familyName, string releaseVersion, IEnvironmentInfo environment)
        {
            return _recorder.IsInstalled(familyName, releaseVersion, environment);
        }

        /// <summary>
        /// Tests if the release is marked as installed.
        /// </summary>
        public bool IsInstalled(Guid releaseId, string environmentPath)
        {
            var env = _recorder.Environments.FirstOrDefault(e => e.GetInstallationPath() == environmentPath);
            if (env == null)
            {
                return false;
            }

            return IsInstalled(releaseId, env);
        }

        public bool IsInstalled(Guid releaseId, IEnvironmentInfo environment)
        {
            return _recorder.IsInstalled(releaseId, environment);
        }

        /// <summary>
        /// Checks whether an installed release exists in any of the environments (local or global).
        /// </summary>
        public bool IsInstalledAnywhere(IRelease release)
        {
            return _recorder.IsInstalledAnywhere(release);
        }

        /// <summary>
        /// Checks whether an installed release exists in any of the environments with a particular global setting (local or global).
        /// </summary>
        public bool IsInstalledAnywhere(Guid releaseId, bool isGlobal)
        {
            return _recorder.IsInstalledAnywhere(releaseId, isGlobal);
        }

        /// <summary>
        /// Gets the releases that are installed with the specified packaging format.
        /// </summary>
        public IEnumerable<IRelease> GetInstalledReleasesByFormat(PackagingFormat format)
        {
            if (!_recorder.Releases.Any())
            {
                return Enumerable.Empty<IRelease>();
            }

            // The list is copied so that the result does not enumerate the recorder's live set
            // lazily.
            return _recorder.Releases.ToList().Where(r => r.PackagingFormat == format);
        }

        public IList<Guid> GetGlobalReleasesInstalled(IFamily family)
        {
            return _recorder.GetGlobalReleasesInstalled(family);
        }

        public IMugenSet<IRelease> Releases
        {
            get
            {
                return _recorder.Releases;
            }
        }

        public IMugenSet<IPlatform> Platforms
        {
            get
            {
                return _recorder.Platforms;
            }
        }
    }
}
