/*
 * Drives the wizard page where the user chooses a local environment or a MegaZarf export.
 * Navigate, run through NavigationCommand, waits for the login prompt and then stores a new
 * installer engine from the current session. It then sets AppContext.MegazarfMode and the parent
 * Flow for the choice and steps to that flow's first view model. While this runs, _navigatingNext
 * blocks repeat calls and going back. Entering the page forward may show the opt-in and settings
 * dialogs, and leaving backward clears the flow and mode.
 */
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace Cyletec.Mugen
{
    public class LocalOrMegaZarfEnvironmentViewModel : WizardControlViewModelBase
    {
        /// <summary>
        /// True only while Navigate runs; Navigate checks it to ignore overlapping calls, and
        /// CanGoPrevious checks it to disable going back.
        /// </summary>
        private volatile bool _navigatingNext = false;
        private readonly IAuthenticationService _authentication;
        private readonly IInstallerState _installerState;
        private readonly WizardFlows _wizardFlows;
        private readonly ISessionManager _sessionManager;
        public const string LocalPath = "Local";
        public const string MegaZarfPath = "MegaZarf";
        private IAsyncCommand<string> _navigationCommand;
        /// <summary>
        /// The login prompt Navigate is waiting on; it is null outside Navigate, because the
        /// finally block clears it.
        /// </summary>
        private Task<bool> _popupCredentials;

        public LocalOrMegaZarfEnvironmentViewModel(
            IAuthenticationService authentication,
            IInstallerState installerState,
            WizardFlows wizardFlows,
            ISessionManager sessionManager)
        {
            _authentication = authentication;
            _installerState = installerState;
            _wizardFlows = wizardFlows;
            _sessionManager = sessionManager;
        }

        public override bool CanGoPrevious => !_navigatingNext;

        public bool IsPromptingForCredentials()
        {
            return _popupCredentials != null && !_popupCredentials.IsCompleted;
        }

        /// <summary>
        /// Returns this node, so the wizard stays put, when a navigation is already running or the
        /// login check gives false. Otherwise it returns the state machine's current node after the
        /// move. A selection other than LocalPath or MegaZarfPath still creates the engine but
        /// changes neither mode nor flow.
        /// </summary>
        public async Task<IMugenStateMachineNode> Navigate(string selection)
        {
            if (_navigatingNext)
            {
                return this;
            }

            try
            {
                _navigatingNext = true;

                // prompt to login if needed
                _popupCredentials = _authentication.EnsureAsync(true, false);
                if (!await _popupCredentials)
                {
                    return this;
                }

                // create an InstallerEngine and store it
                _installerState.InstallerEngine = _sessionManager.Current.CreateInstallerEngine();

                // set appropriate flows based on selection

                switch (selection)
                {
                    // The mode and the flow are set before TryGoNextAsync, so the move happens
                    // with the new flow already in place.
                    case LocalPath:
                        AppContext.MegazarfMode = MegazarfMode.None;
                        ParentStateMachine.Flow = _wizardFlows["NewEnvironmentFlow"];
                        await ParentStateMachine.TryGoNextAsync<NewEnvironmentControlViewModel>();
                        break;
                    case MegaZarfPath:
                        AppContext.MegazarfMode = MegazarfMode.Drop;
                        ParentStateMachine.Flow = _wizardFlows["NewMegaZarfFlow"];
                        await ParentStateMachine.TryGoNextAsync<FileExportViewModel>();
                        break;
                }

                return ParentStateMachine.CurrentNode;
            }
            finally
            {
                // Runs on every exit, including early returns, so going back is enabled again and
                // IsPromptingForCredentials reads false.
                _navigatingNext = false;
                _popupCredentials = null;
            }
        }

        private ulong GetDownloadSizePerPlatform(IMugenContext context, Guid platformId)
        {
            ulong downloadSize = 0;

            if (context == null || context.Releases == null || !context.Releases.Any())
            {
                return 0;
            }

            // Find all of the SDKs that are compatible with the platform.
            List<IRelease> compatibleSdks = context.Releases.Where(r => r.IsSDK && r.PlatformRefs.Contains(platformId)).ToList();

            // If there are none, return 0.
            if (!compatibleSdks.Any())
            {
                return downloadSize;
            }

            // Return the largest possible download (all compatible releases with the largest SDK).
            downloadSize = compatibleSdks.Max(r =>
                context.Families.Where(f => f.Releases.Any(fr => fr.IsCompatibleWith(r)))
                    .Select(f => f.Releases.First(fr => fr.IsCompatibleWith(r)))
                    .Sum(fr => (ulong)fr.RawSize));

            return downloadSize;
        }

        /// <summary>
        /// This is async void, so callers cannot await it, and the dialogs below may still be open
        /// after the call returns.
        /// </summary>
        public override async void OnNodeEntered(WizardDirection direction)
        {
            base.OnNodeEntered(direction);
            // These are cleared on every entry, including a return from a later page, so nothing
            // from an earlier pass stays until Navigate picks again.
            ParentStateMachine.Flow = null;
            _installerState.ExportEnvironmentConfiguration = null;

            if (direction == WizardDirection.Previous)
            {
                return;
            }

            // Both settings default to true when absent, so a first run shows both the opt-in and
            // the settings dialog.
            var firstTime = AppContext.Settings.GetSettingValue("ShowAppSettingsAtFirstRun", true);
            var optInRequired = AppContext.Settings.GetSettingValue("ShowTelemetryOptInScreen", true);

            if (optInRequired)
            {
                var popup = await PopupManager.ShowMessage(Localization.InstallerViewModel_ImprovementProgramTitle,
                    Localization.InstallerViewModel_ImprovementProgram, PopupButtons.YesNo);

                // The answer is stored under ClientTelemetryEnabled as the bool's string form,
                // "True" or "False".
                if (popup == PopupResult.Yes)
                {
                    AppContext.Settings.AddOrUpdateSetting("ClientTelemetryEnabled", true.ToString());
                }
                else
                {
                    AppContext.Settings.AddOrUpdateSetting("ClientTelemetryEnabled", false.ToString());
                }
                // Whatever the answer, clearing this flag keeps the opt-in popup from showing on
                // later entries.
                AppContext.Settings.AddOrUpdateSetting("ShowTelemetryOptInScreen", false.ToString());
            }

            if (firstTime)
            {
                // shows settings the first time the env page comes up when first starting Chopstix
                await ShowSettingsDialog();
            }
        }

        /// <summary>
        /// Leaving is always allowed, and only a backward exit drops the chosen flow and resets
        /// MegazarfMode.
        /// </summary>
        public override Task<bool> OnExitingNode(WizardDirection direction)
        {
            if (direction == WizardDirection.Previous)
            {
                ParentStateMachine.Flow = null;
                AppContext.MegazarfMode = MegazarfMode.None;
            }

            return Task.FromResult(true);
        }

        public override string ViewTypeName => "Cyletec.Mugen.Views.LocalOrMegazarfEnvironmentControl";

        /// <summary>
        /// The command is created on first access and reused after that, so every binding gets the
        /// same command wrapping Navigate.
        /// </summary>
        public IAsyncCommand<string> NavigationCommand => _navigationCommand ?? (_navigationCommand =
                                                              new AsyncRelayCommand<string>(Navigate));
        public override string Header => Cyletec.Mugen.Localization.Titles_EnvironmentDestination;
        public override string Instruction => Cyletec.Mugen.Localization.Instructions_DevelopmentEnvironments;
        public bool IsRootNode { get; } = true;
    }
}
