using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// The command line's IMugenStateMachine (sign-in and sign-out read it): it has no wizard
    /// pages, so there is never a current node and every navigation is refused.
    /// </summary>
    public sealed class ConsoleStateMachine : IMugenStateMachine
    {
        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

        public Stack<IMugenStateMachineNode> VisitedNodes => new Stack<IMugenStateMachineNode>();
        public WizardFlow Flow { get; set; }
        public bool IsStateMachineRunning => false;
        public bool IsNavigating => false;
        public IMugenStateMachineNode RootNode => null;
        public IMugenStateMachineNode CurrentNode => null;
        public IMugenStateMachineNode LastActiveNode => null;
        public IView ContainingView => null;
        public bool CanGoPrevious => false;
        public bool CanGoNext => false;
        public bool IsStartingOver => false;

        public Task WaitAsync() => Task.CompletedTask;
        public void StopStateMachine() { }
        public Task<bool> TryGoPreviousAsync() => Task.FromResult(false);
        public Task<bool> TryGoNextAsync(IMugenStateMachineNode nextNode = null) => Task.FromResult(false);
        public Task<bool> TryGoNextAsync<TViewModel>() where TViewModel : IMugenStateMachineNode => Task.FromResult(false);
        public Task<bool> TryGoNextAsync(Type wizardNodeType) => Task.FromResult(false);
        public Task<bool> TryGoToAsync(IMugenStateMachineNode Destination) => Task.FromResult(false);
        public Task StartOver() => Task.CompletedTask;
        public Task StartOverAtAsync(IMugenStateMachineNode node) => Task.CompletedTask;
    }
}
