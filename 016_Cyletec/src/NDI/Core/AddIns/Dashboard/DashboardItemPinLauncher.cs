/*
 * Turns a saved pin back into a launch. The pin's JSON data is deserialized, and its environment
 * is found in the recorder by matching both name and root. Its release is then looked up by id.
 * LaunchAsync throws a MugenException when either one is missing; otherwise it hands a rebuilt
 * DashboardItem to the dashboard service. IsPinValid runs the same two checks but returns false
 * instead of throwing.
 */
using System;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.NDI.UI.Pinning;
using Cyletec.NDI.Utilities;
using Newtonsoft.Json;
using System.Linq;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
    /// <summary>
    /// This class is used for pinning a shortcut to an app on the desktop.
    /// </summary>
    public class DashboardItemPinLauncher : IPinLauncher
    {
        public const string LaunchType = "DashboardItem";
        private readonly IDashboardService _dashboardService;
        private readonly IRecorder _recorder;

        public DashboardItemPinLauncher(IDashboardService dashboardService, IRecorder recorder)
        {
            Argument.ValidateNotNull(() => dashboardService);
            Argument.ValidateNotNull(() => recorder);

            _dashboardService = dashboardService;
            _recorder = recorder;
        }

        public Task LaunchAsync(Pin pin)
        {
            var data = JsonConvert.DeserializeObject<DashboardItemPinData>(pin.Data);
            // GetEnvironmentIdFromData returns Guid.Empty when no environment matches, and the
            // lookup below decides what happens next.
            var environmentId = GetEnvironmentIdFromData(data);

            // The Any check handles an empty environment set before the key lookup is tried.
            if (!_recorder.Environments.Any() || !_recorder.Environments.ContainsKey(environmentId))
            {
                throw new MugenException(Localization.InstallerViewModel_EnvironmentNotFound.FormatCurrent(data.EnvironmentName));
            }
            IEnvironmentInfo environment = _recorder.Environments[environmentId];

            if (!_recorder.Releases.Any() || !_recorder.Releases.ContainsKey(data.ReleaseId))
            {
                throw new MugenException(Localization.InstallerViewModel_ReleaseRequiredWasUninstalled);
            }
            // GroupName and display text are left unset on the rebuilt item. Only the fields
            // copied here reach the launcher.
            DashboardItem item = new DashboardItem
            {
                Id = data.Id,
                Args = data.Args,
                ItemType = data.ItemType,
                CmdSpecifier = data.CmdSpecifier,
                Release = _recorder.Releases[data.ReleaseId]
            };

            // The service resolves a launcher by ItemType and turns synchronous launch failures
            // into a DashboardException.
            return _dashboardService.LaunchItemAsync(item, environment);
        }

        /// <summary>
        /// The checks run synchronously and are wrapped in completed tasks. A pin is valid only
        /// while both its environment and its release are still in the recorder.
        /// </summary>
        public Task<bool> IsPinValid(Pin pin)
        {
            var data = JsonConvert.DeserializeObject<DashboardItemPinData>(pin.Data);

            var environmentId = GetEnvironmentIdFromData(data);

            if (!_recorder.Environments.Any() || !_recorder.Environments.ContainsKey(environmentId))
            {
                return Task.FromResult(false);
            }

            if (!_recorder.Releases.Any() || !_recorder.Releases.ContainsKey(data.ReleaseId))
            {
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        private Guid GetEnvironmentIdFromData(DashboardItemPinData data)
        {
            // Matching on both name and root keeps two environments with the same name but
            // different roots apart, and the first match wins.
            var environment = _recorder.Environments.FirstOrDefault(e => (e.Name == data.EnvironmentName) 
            && (e.Root == data.EnvironmentRoot));

            if(environment != null)
            {
                return environment.Id;
            }

            return Guid.Empty;
        }
    }
}
