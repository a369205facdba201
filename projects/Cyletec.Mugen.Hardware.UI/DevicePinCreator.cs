using System.Threading.Tasks;
using Cyletec.NDI.Core.AddIns.Dashboard;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.UI.Pinning;
using Newtonsoft.Json;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Pin creator of the hardware dashboard item (HardwareTabModule registers it): asks for the console to pin with
    /// the favourite-console popup and makes a "Device" pin holding its serial number, which DevicePinLauncher looks
    /// for when the pin is launched.
    /// </summary>
    public class DevicePinCreator : IPinCreator
    {
        private readonly IDashboardService _dashboardService;
        private readonly IPopupManager _popupManager;
        private readonly IViewModelFactory _viewModelFactory;

        public DevicePinCreator(IDashboardService dashboardService, IPopupManager popupManager, IViewModelFactory viewModelFactory)
        {
            _dashboardService = dashboardService;
            _popupManager = popupManager;
            _viewModelFactory = viewModelFactory;
        }

        /// <summary>The pin of the console picked in the popup, or null when the popup is cancelled.</summary>
        public async Task<Pin> CreatePinAsync(DashboardItem item, IEnvironmentInfo environment)
        {
            var popup = _viewModelFactory.GetPopup<HardwareFavoritePopup>();
            popup.Text = item.DisplayText + " (" + environment.Name + ")";

            if (await _popupManager.Show(popup) == PopupResult.Cancel)
            {
                return null;
            }

            // The popup only closes with OK once a console is selected (its validation).
            IDevice device = popup.SelectedDevice.Device;
            DashboardGroup group = _dashboardService.GetGroupByName(item.GroupName);
            return new Pin
            {
                DisplayTextEn = item.DisplayTextEn,
                DisplayTextJa = item.DisplayTextJa,
                Icon = group.Icon,
                LaunchType = DevicePinLauncher.LaunchType,
                DisplayText = popup.Text,
                Data = JsonConvert.SerializeObject(new DashboardHardwareItemPinData
                {
                    EnvironmentName = environment.Name,
                    EnvironmentRoot = environment.Root,
                    ReleaseId = item.Release.Id,
                    Args = item.Args,
                    CmdSpecifier = item.CmdSpecifier,
                    ItemType = item.ItemType,
                    Id = item.Id,
                    SerialNumber = (string)device.GetType().GetProperty("Serial")?.GetValue(device)
                })
            };
        }
    }
}
