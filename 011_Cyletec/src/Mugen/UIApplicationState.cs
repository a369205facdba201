/*
 * Exposes a single UI-side application state, created in the static constructor, that adds dialog
 * flows and the captured SynchronizationContext. Context is whatever
 * SynchronizationContext.Current is on the thread that first touches this type, and it is null if
 * that thread has none. ShowSettingsDialog chains up to three popups in order: the telemetry
 * opt-in, a first-run cache location notice, then the settings panel itself.
 */
using System.Threading;
using System.Threading.Tasks;
using Cyletec.NDI.Infrastructure.IoC;
using Cyletec.NDI.Localization;
using Cyletec.NDI.UI.Dialogs;
using System;

namespace Cyletec.Mugen {
	public class UIApplicationState : ApplicationState, IUIApplicationState {
		public static UIApplicationState Instance { get; private set; }

		static UIApplicationState() {
			Instance = new UIApplicationState();
			// Captured once. Later code marshalling through Context depends on the type first
			// being touched on the UI thread.
			Instance.Context = SynchronizationContext.Current;
		}

		private object globalLock = new object();

		private UIApplicationState() { }

		/// <summary>
		/// Gets the synchronization context.
		/// </summary>
		/// <value>The synchronization context.</value>
		public SynchronizationContext Context { get; private set; }

		public ManualResetEvent AllApplicationTabsInitializedEvent { get; private set; }

		public Task<PopupResult> ShowCancelDialog() {
			return MugenDialogHelper.MugenDialog(Localization.InstallerViewModel_MugenAttention,
				Localization.InstallerViewModel_ShouldCancel, false, true, "");
		}

		public async Task<PopupResult> ShowSettingsDialog() {

			// show the app settings popup and if these settings are selected, go into the flow
			bool firstTime = this.Settings.GetSettingValue<bool>("ShowAppSettingsAtFirstRun", true);
			bool showOptInScreen = this.Settings.GetSettingValue<bool>("ShowTelemetryOptInScreen", true);
			// The opt-in is asked until it is answered once. Either answer stores
			// ClientTelemetryEnabled and then clears ShowTelemetryOptInScreen.
			if (showOptInScreen) {
				var optInResult = await MessagePopup.Show(Localization.InstallerViewModel_ImprovementProgramTitle,
					Localization.InstallerViewModel_ImprovementProgram, PopupButtons.YesNo);

				if (optInResult == PopupResult.Yes) {
					this.Settings.AddOrUpdateSetting("ClientTelemetryEnabled", true.ToString());
				} else {
					this.Settings.AddOrUpdateSetting("ClientTelemetryEnabled", false.ToString());
				}

				this.Settings.AddOrUpdateSetting("ShowTelemetryOptInScreen", false.ToString());
			}

			// first time, let the user know about cache locations, otherwise, they are just coming into settings, and are likely aware
			if (firstTime) {
				await MessagePopup.Show(Localization.InstallerViewModel_MugenAttention,
					Localization.InstallerViewModel_CheckCacheLocationAtFirstRun, PopupButtons.OK);
			}

			// The view model comes from the locator on each call. Its panels are initialized
			// before Show, and Show's result becomes this method's result.
			var settingsViewModel = ServiceLocator.Get<SettingsControlViewModel>();
			settingsViewModel.InitializeSettingsPanels();

			return await settingsViewModel.Show();
		}

		public bool CanEnableSettings(IMugenStateMachineNode currentNode) {
			// Settings availability is decided entirely by the current state machine node.
			return currentNode.CanChangeSettings;
		}
	}
}
