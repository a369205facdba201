using System.Threading.Tasks;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Base of the wizard steps (nodes of an <see cref="IMugenStateMachine"/>). By default a step
    /// lets the user go back and forth, sign in and open the settings; steps override what they
    /// restrict. Entering and leaving are allowed unless an override says otherwise.
    /// </summary>
    public abstract class StateMachineViewModelBase : ViewModelBase, IMugenStateMachineNode
    {
        public virtual bool CanGoPrevious { get; protected set; } = true;

        public virtual bool CanGoNext => true;

        public virtual bool CanChangeSignin => true;

        public virtual bool CanChangeSettings => true;

        public virtual bool IsFinalStep => false;

        public virtual bool RequireStartOverOnSignIn => true;

        public abstract string ViewTypeName { get; }

        public IMugenStateMachine ParentStateMachine { get; set; }

        /// <summary>The step to go to next, or null to let the state machine decide.</summary>
        public virtual IMugenStateMachineNode GetNextStep()
        {
            return null;
        }

        public virtual Task<bool> OnEnteringNode(WizardDirection direction)
        {
            return Task.FromResult(true);
        }

        public virtual void OnNodeEntered(WizardDirection direction)
        {
        }

        public virtual Task<bool> OnExitingNode(WizardDirection direction)
        {
            return Task.FromResult(true);
        }

        public virtual void OnNodeExit(WizardDirection direction)
        {
        }

        /// <summary>Asks the state machine to move on; returns the step it is on afterwards.</summary>
        public async Task<IMugenStateMachineNode> GoNext()
        {
            await ParentStateMachine.TryGoNextAsync();
            return ParentStateMachine.CurrentNode;
        }

        /// <summary>Asks the state machine to go back; returns the step it is on afterwards.</summary>
        public async Task<IMugenStateMachineNode> GoBack()
        {
            await ParentStateMachine.TryGoPreviousAsync();
            return ParentStateMachine.CurrentNode;
        }

        /// <summary>
        /// Shows the settings popup. The first time, the user is asked about the improvement
        /// program (the answer is kept in ClientTelemetryEnabled) and, while ShowAppSettingsAtFirstRun
        /// is set, told to check the cache location.
        /// </summary>
        public virtual async Task<PopupResult> ShowSettingsDialog()
        {
            var settings = AppContext.Settings;
            bool firstTime = settings.GetSettingValue("ShowAppSettingsAtFirstRun", true);
            bool showOptInScreen = settings.GetSettingValue("ShowTelemetryOptInScreen", true);
            if (showOptInScreen)
            {
                var optInResult = await PopupManager.ShowMessage(Localization.InstallerViewModel_ImprovementProgramTitle,
                    Localization.InstallerViewModel_ImprovementProgram, PopupButtons.YesNo);

                settings.AddOrUpdateSetting("ClientTelemetryEnabled", (optInResult == PopupResult.Yes).ToString());
                settings.AddOrUpdateSetting("ShowTelemetryOptInScreen", false.ToString());
            }

            if (firstTime)
            {
                await PopupManager.ShowMessage(Localization.InstallerViewModel_MugenAttention,
                    Localization.InstallerViewModel_CheckCacheLocationAtFirstRun, PopupButtons.OK);
            }

            var settingsViewModel = ViewModelFactory.GetPopup<SettingsControlViewModel>();
            settingsViewModel.InitializeSettingsPanels();

            return await PopupManager.Show(settingsViewModel);
        }
    }
}
