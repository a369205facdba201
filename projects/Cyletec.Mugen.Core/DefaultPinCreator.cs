using System;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.NDI.Core.AddIns.Dashboard;
using Cyletec.NDI.Installer;
using Cyletec.NDI.UI.Dialogs;
using Cyletec.NDI.UI.Pinning;
using Newtonsoft.Json;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Pin Creator for default dashboard items.
    /// </summary>
    public class DefaultPinCreator : IPinCreator
    {
        private readonly IDashboardService _dashboardService;
        private readonly IPopupManager _popupManager;

        /// <summary>
        /// Initializes a new <see cref="DefaultPinCreator"/> instance.
        /// </summary>
        /// <param name="dashboardService">An <see cref="IDashboardService"/> instance.</param>
        /// <param name="popupManager">An <see cref="IPopupManager"/> instance.</param>
        public DefaultPinCreator(IDashboardService dashboardService, IPopupManager popupManager)
        {
            _dashboardService = dashboardService;
            _popupManager = popupManager;
        }

        /// <summary>
        /// Asynchronously creates a <see cref="Pin"/> based on the provided <see cref="DashboardItem"/>.
        /// </summary>
        /// <param name="item">The <see cref="DashboardItem"/> from which a <see cref="Pin"/> is to be created.</param>
        /// <param name="environment">The <see cref="IEnvironmentInfo"/> to associate with the new <see cref="Pin"/>.</param>
        /// <returns>A task of <see cref="Pin"/>.</returns>
        public async Task<Pin> CreatePinAsync(DashboardItem item, IEnvironmentInfo environment)
        {
            // The suggested label carries the environment name, e.g. "Build Tools (Staging)", so
            // pins from different environments can be told apart.
            string pinText = item.DisplayText + " (" + environment.Name + ")";

            TextPopup popup = new TextPopup()
            {
                Title = Localization.Titles_AddFavorite,
                Text = pinText
            };

            PopupResult result = await _popupManager.Show(popup);
            if (result == PopupResult.Cancel)
            {
                // Null means the user cancelled; callers must treat a null pin as "nothing to
                // save".
                return null;
            }

            // The user may have edited the text in the popup, so the label is read back from it.
            pinText = popup.Text;

            // The pin icon comes from the item's group; a null group here would throw when its
            // Icon is read.
            DashboardGroup group = _dashboardService.GetGroupByName(item.GroupName);
            // Data holds serialized JSON with the environment, release and command details, so the
            // pin can relaunch the item later without the current dashboard state.
            var pin = new Pin
            {
                DisplayTextEn = item.DisplayTextEn,
                DisplayTextJa = item.DisplayTextJa,
                Icon = group.Icon,
                LaunchType = "DashboardItem",
                DisplayText = pinText,
                Data = JsonConvert.SerializeObject(new DashboardItemPinData()
                {
                    EnvironmentName = environment.Name,
                    EnvironmentRoot = environment.Root,
                    ReleaseId = item.Release.Id,
                    Args = item.Args,
                    CmdSpecifier = item.CmdSpecifier,
                    ItemType = item.ItemType,
                    Id = item.Id
                })
            };
            return pin;
        }
    }
}
