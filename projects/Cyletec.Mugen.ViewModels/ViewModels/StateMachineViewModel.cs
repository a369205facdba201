namespace Cyletec.Mugen
{
    /// <summary>
    /// A view model over the wizard state machine (registered by the composition root); the main
    /// window itself binds <see cref="ApplicationViewModel"/>, which holds the same state machine.
    /// </summary>
    public class StateMachineViewModel : ViewModelBase
    {
        public StateMachineViewModel(IMugenStateMachine stateMachine)
        {
            StateMachine = stateMachine;
        }

        public IMugenStateMachine StateMachine { get; }
    }
}
