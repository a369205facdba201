/*
 * A wizard step that lets the user choose between two install sources. The view binds
 * NavigationCommand, which passes a selection string to Navigate, and Navigate asks the parent
 * state machine to advance to one of two next steps, handing on the shared installer state where
 * the next step needs it.
 */
using Cyletec.TORRALIX.InstallerModel;
using System;
using System.Windows.Input;

namespace Cyletec.Mugen
{
    public class InstallOptionsViewModel : WizardControlViewModelBase
    {
        #region Constants

        /// <summary>
        /// Navigate compares the command parameter to these two values exactly, so a view must send
        /// one of them verbatim.
        /// </summary>
        public const string InternetPath = "Internet";
        public const string FilePath = "File";

        #endregion

        #region Variables

        private readonly InstallerState _installerState;

        private ICommand _navigationCommand;

        #endregion

        #region Constructors

        public InstallOptionsViewModel(InstallerState installerState, IUIApplicationState appState) : base(appState)
        {
            _installerState = installerState;
        }

        #endregion

        #region Properties

        public override String ViewTypeName { get { return "Cyletec.Mugen.Views.InstallOptionsControl"; } }

        public async void Navigate(String selection)
        {
            // A selection matching neither constant falls through the switch, and the wizard stays
            // on this step.
            switch (selection)
            {
                case InternetPath:
                    await ParentStateMachine.TryGoNextAsync(new LocalOrMegaZarfEnvironmentViewModel(_appState));
                    break;
                case FilePath:
                    await ParentStateMachine.TryGoNextAsync(new FileInstallationViewModel(_installerState, _appState, this));
                    break;
            }
        }

        /// <summary>
        /// Created on first access and cached, so every binding gets the same command instance.
        /// </summary>
        public ICommand NavigationCommand { get { return _navigationCommand ?? (_navigationCommand = new RelayCommand<String>(Navigate)); } }

        public override String Header
        {
            get { return Localization.Labels_InstallNewEnvironment; }
        }

        /// <summary>
        /// Gets the text of the instructions that are presented with this child wizard control view.
        /// </summary>
        public override String Instruction
        {
            get
            {
                return Localization.Instructions_DevelopmentEnvironments;
            }
        }

        public bool IsRootNode
        {
            get
            {
                // Reference comparison: true only when this exact instance is the state machine's
                // root node.
                return ParentStateMachine.RootNode == this;
            }
        }
    }

    #endregion
}
