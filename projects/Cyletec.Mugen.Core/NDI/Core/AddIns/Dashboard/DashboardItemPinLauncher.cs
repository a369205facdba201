/*
 * Launches and checks dashboard pins. The pin's JSON data becomes a DashboardItemPinData, the
 * environment is found in the recorder by name and root, and the release is looked up by id.
 * LaunchAsync rebuilds a DashboardItem and hands it to the dashboard service, throwing
 * MugenException if the environment or release is gone. IsPinValid runs the same checks but
 * returns false.
 */
using Cyletec.Mugen;
using Cyletec.NDI.UI.Pinning;
using Cyletec.NDI.Utilities;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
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

			var environmentId = GetEnvironmentIdFromData(data);
			if (!_recorder.Environments.Any() || !_recorder.Environments.ContainsKey(environmentId))
			{
				// The message shows the pinned environment name, since no id match may have been
				// found.
				throw new MugenException(string.Format(Localization.InstallerViewModel_EnvironmentNotFound, data.EnvironmentName));
			}

			// The item is rebuilt with the pinned item's own Id, args, type and command from the
			// pin.
			var environment = _recorder.Environments[environmentId];

			// The release is checked only after the environment, and a missing release gets its
			// own localized message.
			if (!_recorder.Releases.Any() || !_recorder.Releases.ContainsKey(data.ReleaseId))
			{
				throw new MugenException(Localization.InstallerViewModel_ReleaseRequiredWasUninstalled);
			}

			var item = new DashboardItem
			{
				Id = data.Id,
				Args = data.Args,
				ItemType = data.ItemType,
				CmdSpecifier = data.CmdSpecifier,
				Release = _recorder.Releases[data.ReleaseId],
			};

			// The service picks the launcher from item.ItemType, so the pinned type decides how
			// the item runs.
			return _dashboardService.LaunchItemAsync(item, environment);
		}

		/// <summary>
		/// Builds and launches nothing, and completes at once through Task.FromResult.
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
			// Both name and root must match, and FirstOrDefault takes the first environment if
			// several share them.
			var environment = _recorder.Environments.FirstOrDefault(e => e.Name == data.EnvironmentName && e.Root == data.EnvironmentRoot);

			return environment != null ? environment.Id : Guid.Empty;
		}
	}
}
