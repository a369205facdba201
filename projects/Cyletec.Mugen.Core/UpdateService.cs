using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common;
using static Cyletec.NDI.Common.Constants;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Works out which installed releases can move to their family's latest release. It changes
    /// ReleaseSelected on the families as it goes, so a check leaves the engine state modified.
    /// </summary>
    public class UpdateService
    {
        private readonly IApplicationContext _applicationState;
        private readonly IInstallerEngine _installerEngine;

        public UpdateService(IInstallerEngine installerEngine, IApplicationContext applicationState)
        {
            _installerEngine = installerEngine;
            _applicationState = applicationState;
        }
        /// <summary>
        /// Gets the list of available updates, optionally configuring the engine to the environment first. When some
        /// families can't be updated and unsafe package selection is not enabled, a second pass is made with the
        /// engine in an unsafe state.
        /// </summary>
        /// <param name="environment">
        /// The environment.
        /// </param>
        /// <param name="reconfigureEngine">
        /// When false, the engine is not reconfigured and no second pass is made.
        /// </param>
        /// <returns>
        /// An awaitable task to return collection of IRelease objects representing available software updates.
        /// </returns>
        /// <exception cref="UpdateNotPossibleException">
        /// Thrown when updates are not possible; the exception contains the families that reject the update.
        /// </exception>
        public async Task<IEnumerable<IRelease>> GetAvailableUpdatesAsync(IEnvironmentInfo environment, bool reconfigureEngine = true)
        {
            // CheckForUpdatesAsync overwrites this flag on its worker thread from the installed
            // packages, so the value set here is replaced before the search.
            _applicationState.IsUnsafe = false;
            UpdateDetails updateDetails = await (reconfigureEngine ? this.ConfigureEngineAndCheckForUpdatesAsync(environment) : this.CheckForUpdatesAsync(environment));

            if (updateDetails.NotUpdatable.Any())
            {
                var unsafePackageSelectMode = _applicationState.Settings.GetSettingValue("UnsafePackageSelectionEnabled", false);
                // When unsafe selection is already enabled, a retry in unsafe mode cannot help, so
                // the failure is reported at once.
                if (unsafePackageSelectMode)
                {
                    throw new UpdateNotPossibleException(updateDetails.NotUpdatable);
                }

                if (!reconfigureEngine)
                {
                    throw new UpdateNotPossibleException(updateDetails.NotUpdatable);
                }

                // set flag to test for unsafe packages for the next pass
                _applicationState.IsUnsafe = true;

                // re-configure engine for the second pass retrying the update check, this check includes support for banned updates
                updateDetails = await this.ConfigureEngineAndCheckForUpdatesAsync(environment);

                // reset flag back to safe updates only
                _applicationState.IsUnsafe = false;
                if (updateDetails.NotUpdatable.Any())
                {
                    throw new UpdateNotPossibleException(updateDetails.NotUpdatable);
                }

                // The second pass may succeed only by overriding compatibility. Those updates are
                // refused, reporting their families.
                if (updateDetails.Updates.Any(u => u.Family.ReleaseSelected.IsCompatibilityOverridden))
                {
                    throw new UpdateNotPossibleException(updateDetails.Updates.Where(u => u.Family.ReleaseSelected.IsCompatibilityOverridden).Select(r => r.Family));
                }

                // Also refuses when any installed release that is its family's selected release
                // already overrides compatibility.
                var bangradedImages = environment.InstalledReleases.Where(r => (r != null) && (r.Family) != null && (r.Family.ReleaseSelected == r) && (r.IsCompatibilityOverridden)).Select(r => r.Family).ToList();
                if (bangradedImages.Any())
                {
                    throw new UpdateNotPossibleException(bangradedImages);
                }
            }

            return updateDetails.Updates;
        }

        private async Task<UpdateDetails> ConfigureEngineAndCheckForUpdatesAsync(IEnvironmentInfo environment)
        {
            _installerEngine.SetEnvironment(environment);
            return await this.CheckForUpdatesAsync(environment);
        }

        private Task<UpdateDetails> CheckForUpdatesAsync(IEnvironmentInfo environment)
        {
            // Runs on a thread-pool thread, so IsUnsafe and the family selections are written from
            // off the caller's thread.
            return Task.Run<UpdateDetails>(() =>
            {
                _applicationState.IsUnsafe = environment.InstalledReleases.HasUnsafePackage();

                var details = new UpdateDetails();
                this.GetUpdatesAvailableStartingWithSdk(environment, details);
                return details;
            });
        }

        /// <summary>
        /// Updates the currently selected SDK first and the other families only if that succeeded
        /// completely.
        /// </summary>
        private void GetUpdatesAvailableStartingWithSdk(IEnvironmentInfo environment, UpdateDetails details)
        {
            // releases is restricted to the currently selected sdk
            foreach (var release in environment.InstalledReleases.Where(r => (r != null) && r.Family.IsCurrentlySelectedSDK() && (r.Family != null) && (r.Family.IsUpgradeAvailable())).ToList())
            {
                if (release.Family.IsUpgradeAvailable())
                {
                    try
                    {
                        // Setting ReleaseSelected may throw. A CompatibilityException stops the
                        // search immediately with its incompatible families; a MugenException
                        // marks just this family and carries on.
                        release.Family.ReleaseSelected = release.Family.LatestRelease;
                        details.Updates.Add(release);
                    }
                    catch (CompatibilityException cex)
                    {
                        details.NotUpdatable.AddRange(cex.IncompatibleFamilies);
                        return;
                    }
                    catch (MugenException)
                    {
                        details.NotUpdatable.Add(release.Family);
                    }
                }
            }

            if (!details.NotUpdatable.Any())
            {
                this.GetUpdatesAvailable(environment, details);
            }
        }

        /// <summary>
        /// Repeats until a pass finds no new upgradable releases. Each pass sees upgrades unlocked
        /// by the previous one and handles shallower dependency depths first.
        /// </summary>
        private void GetUpdatesAvailable(IEnvironmentInfo environment, UpdateDetails details)
        {
            // releases is a snapshot of the released list, which gets updated after each update
            // releases is restricted to applications (or any release family not the selected sdk)
            var releases =
                environment.InstalledReleases.Where(r => (r != null) && !r.Family.IsCurrentlySelectedSDK() && (r.Family != null) && (r.Family.IsUpgradeAvailable()))
                    .OrderBy(r => r.DependencyDepth)
                    .ToList()
                    .Except(details.Updates)
                    .ToList();

            if (releases.Any())
            {
                foreach (var release in releases)
                {
                    if (release.Family.IsUpgradeAvailable())
                    {
                        try
                        {
                            release.Family.ReleaseSelected = release.Family.LatestRelease;
                        }
                        catch (MugenException)
                        {
                            details.NotUpdatable.Add(release.Family);
                        }

                        // Added even when selecting the latest release failed, so the same release
                        // can appear both in Updates and, by family, in NotUpdatable.
                        details.Updates.Add(release);
                    }
                }

                this.GetUpdatesAvailable(environment, details);
            }
        }
    }
}
