/*
 * Extends the plugin contract with a wizard interface that builds a view model from hardware and
 * app state and raises node and dialog events.
 */
using System;
using Cyletec.Mugen;

namespace Cyletec.Mugen
{
    public interface IMugenUIPlugin : IMugenPlugin
    {
        IApplicationContext UIAppState { get; }

        IMugenStateMachineNode LastNonPluginNode { get; }

        WizardControlViewModelBase ConfigureForGraphicalInterface(HardwareState hwState, IApplicationContext appState);

        event Action<IMugenStateMachineNode> WizardUIEvent;

        event Action<IWizardDialogNode> DialogUIEvent;
    }
}
