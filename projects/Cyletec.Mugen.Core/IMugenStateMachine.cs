/*
 * Declares a wizard navigator that keeps visited nodes on a stack and tracks the root, current and
 * last active node. It offers async moves forward, back, to a given node, and back to the start.
 * The moves return a bool, and property changes are raised through INotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>Drives navigation between the nodes of a wizard.</summary>
    public interface IMugenStateMachine : INotifyPropertyChanged
    {
        Stack<IMugenStateMachineNode> VisitedNodes { get; }

        WizardFlow Flow { get; set; }

        bool IsStateMachineRunning { get; }

        bool IsNavigating { get; }

        IMugenStateMachineNode RootNode { get; }

        IMugenStateMachineNode CurrentNode { get; }

        IMugenStateMachineNode LastActiveNode { get; }

        IView ContainingView { get; }

        bool CanGoPrevious { get; }

        bool CanGoNext { get; }

        bool IsStartingOver { get; }

        Task WaitAsync();

        void StopStateMachine();

        Task<bool> TryGoPreviousAsync();

        /// <summary>
        /// nextNode defaults to null, which leaves the choice of the next node to the
        /// implementation.
        /// </summary>
        Task<bool> TryGoNextAsync(IMugenStateMachineNode nextNode = null);

        Task<bool> TryGoNextAsync<TViewModel>() where TViewModel : IMugenStateMachineNode;

        Task<bool> TryGoNextAsync(Type wizardNodeType);

        Task<bool> TryGoToAsync(IMugenStateMachineNode Destination);

        Task StartOver();

        Task StartOverAtAsync(IMugenStateMachineNode node);
    }
}
