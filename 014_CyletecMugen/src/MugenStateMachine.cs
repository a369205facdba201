using Cyletec.NDI.App.Utilities;
using Cyletec.NDI.PluginInterfaces;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Cyletec.Mugen
{
    /// <summary>
    /// This class is the State machine for MUGEN.
    /// </summary>
    public class MugenStateMachine : BindableBase, IMugenStateMachine
    {
        private WizardFlow _flow;

        private bool _isNavigating;
        private IMugenStateMachineNode _rootNode;
        private readonly Stack<IMugenStateMachineNode> _nodes = new Stack<IMugenStateMachineNode>();
        private IMugenStateMachineNode _currentNode;

        private IObjectCreator ObjectCreator { get; set; }

        public MugenStateMachine(IObjectCreator objectCreator)
        {
            IsStateMachineRunning = false;
            this.ObjectCreator = objectCreator;
        }

        /// <summary>
        /// Global accessor for a singleton <see cref="MugenStateMachine"/>, assigned when the first node enters.
        /// </summary>
        public static IMugenStateMachine Instance { get; private set; }

        /// <summary>
        /// All previous visited nodes.
        /// </summary>
        public Stack<IMugenStateMachineNode> VisitedNodes
        {
            // The copy is built by enumerating the stack top-first and pushing, so the returned
            // stack holds the visited nodes in reverse order: the oldest visit is on top.
            get { return new Stack<IMugenStateMachineNode>(_nodes); }
        }

        /// <summary>
        /// Current state of stack, true if running.
        /// </summary>
        public bool IsStateMachineRunning { get; private set; }

        /// <summary>
        /// Initial node.
        /// </summary>
        public IMugenStateMachineNode RootNode
        {
            get { return _rootNode; }
            private set
            {
                // check if it's the same object
                if (value == _rootNode) return;

                _rootNode = value;
            }
        }

        /// <summary>
        /// Current node.
        /// </summary>
        public IMugenStateMachineNode CurrentNode
        {
            get { return _currentNode; }
            private set
            {
                // check if it's the same object
                if (value == _currentNode) return;

                _currentNode = value;

                // return if null object
                if (_currentNode == null) return;

                // set state machine
                _currentNode.ParentStateMachine = this;

                // set view template
                DataTemplateManager.RegisterTemplate(_currentNode.GetType(), ReflectionHelper.GetTypeByName(_currentNode.ViewTypeName));

                // raise notify
                OnPropertyChanged("CurrentNode");
            }
        }

        /// <summary>
        /// Node previously active.
        /// </summary>
        public IMugenStateMachineNode LastActiveNode { get; private set; }

        /// <summary>
        /// The instance that has access to this state machine.
        /// </summary>
        public IView ContainingView { get; private set; }

        /// <summary>
        /// Checks if the state machine can go back to any previously visited node.
        /// </summary>
        public bool CanGoPrevious
        {
            get
            {
                if (!IsStateMachineRunning || CurrentNode == null)
                    return false;

                return _nodes.Any() && CurrentNode.CanGoPrevious;
            }
        }

        /// <summary>
        /// Checks if the state machine can go to the current node's next <see cref="IMugenStateMachineNode"/>.
        /// </summary>
        public bool CanGoNext
        {
            get
            {
                if (!IsStateMachineRunning || CurrentNode == null)
                    return false;

                return CurrentNode.CanGoNext;
            }
        }

        /// <summary>
        /// Occurs when the state machine is about to be shut down.
        /// Alerts listeners that need to do cleanup at the end of the state machine.
        /// </summary>
        public event Action<IMugenStateMachine> StateMachineStopping;

        /// <summary>
        /// Starts the MugenStateMachine from an initial state node.
        /// </summary>
        public async void Initialize(IMugenStateMachineNode InitialNode)
        {
            if (InitialNode == null)
            {
                throw new ArgumentNullException();
            }

            if (IsStateMachineRunning) return;
            IsStateMachineRunning = true;
            _rootNode = InitialNode;
            // Entering the root counts as a forward step; Instance is only assigned after the root
            // accepted entry, so a rejected root leaves the machine marked running with no current
            // node.
            bool navigationSucceeded = await TryStepToNode(InitialNode, WizardDirection.Next);
            if (!navigationSucceeded)
            {
                throw new MugenException(Localization.InstallerViewModel_InvalidStateMachineRoot);
            }
            Instance = this;
        }

        /// <summary>
        /// Stops the state machine.
        /// </summary>
        public void StopStateMachine()
        {
            if (!IsStateMachineRunning) return;

            if (this.StateMachineStopping != null)
            {
                this.StateMachineStopping(this);
            }

            // Clearing CurrentNode first makes Flow and FlowIndex return null and -1 at once,
            // before the running flag drops.
            CurrentNode = null;
            LastActiveNode = null;
            IsStateMachineRunning = false;
        }

        /// <summary>
        /// Triggers navigation towards the previous <see cref="IMugenStateMachineNode"/>.
        /// </summary>
        public Task<bool> TryGoPreviousAsync()
        {
            if (!IsStateMachineRunning)
            {
                throw new InvalidOperationException();
            }

            if (!CanGoPrevious)
                return Task.FromResult(false);

            // The target is popped only after a successful step, so a refused backward step
            // keeps that history entry.
            return TryStepBack();
        }

        private async Task<bool> TryStepBack()
        {
            if (!await TryStepToNode(_nodes.Peek(), WizardDirection.Previous))
                return false;

            _nodes.Pop();
            return true;
        }

        /// <summary>
        /// True only while StartOver or StartOverAt is awaiting its step, letting nodes tell a
        /// restart from normal navigation.
        /// </summary>
        public bool IsStartingOver { get; private set; }

        public bool IsNavigating
        {
            get { return _isNavigating; }
            private set { SetProperty(ref _isNavigating, value); }
        }

        /// <summary>
        /// Triggers navigation towards the next <see cref="IMugenStateMachineNode"/>.
        /// </summary>
        /// <param name="nextNode">If specified, will navigate to this node (this will allow for cycles)
        /// instead of going to the default next node</param>
        /// <returns>True if navigation succeded</returns>
        public async Task<bool> TryGoNextAsync(IMugenStateMachineNode nextNode = null)
        {
            if (!IsStateMachineRunning)
                throw new InvalidOperationException();

            try
            {
                // if current node is null
                if (!this.CanGoNext)
                    return false;

                // A final step never pushes history; it restarts, either at the given node, at the
                // node's own next step, or at RootNode when neither exists.
                if (CurrentNode.IsFinalStep)
                {
                    // the step is final
                    if (nextNode == null)
                        nextNode = CurrentNode.GetNextStep();

                    if (nextNode == null)
                        StartOver();
                    else
                        StartOverAt(nextNode);
                    return true;
                }

                // Captured before stepping because a successful step replaces CurrentNode; the old
                // node is pushed only when entry succeeded.
                var previousStep = CurrentNode;
                // regular step
                if (await TryStepToNode(nextNode, WizardDirection.Next))
                {
                    _nodes.Push(previousStep);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Errors from node hooks are shown to the user and reported as a failed step
                // instead of propagating.
                await MessagePopup.ShowError(ex);
            }
            return false;
        }


        /// <summary>
        /// Triggers navigation to a remote destination <see cref="IMugenStateMachineNode"/>.
        /// </summary>
        public Task<bool> TryGoToAsync(IMugenStateMachineNode Destination)
        {
            if (!IsStateMachineRunning)
            {
                throw new InvalidOperationException();
            }

            return TryGoNextAsync(Destination);
        }

        /// <summary>
        /// Restarts the whole wizard, going back to the RootNode.
        /// Resets the current list of visited nodes.
        /// </summary>
        public async void StartOver()
        {
            // Restarts can be requested from worker threads; the work is re-posted to the UI
            // dispatcher because it changes bound properties.
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                await Application.Current.Dispatcher.BeginInvoke(new Action(() => { this.StartOver(); }));
                return;
            }
            Flow = null;
            _nodes.Clear();
            IsStartingOver = true;
            await TryStepToNode(RootNode, WizardDirection.StartOver);
            IsStartingOver = false;
            LastActiveNode = null;
        }

        /// <summary>
        /// Restarts the whole flow at a specific node. Resets the current list of visited nodes.
        /// </summary>
        public async void StartOverAt(IMugenStateMachineNode node)
        {
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                await Application.Current.Dispatcher.BeginInvoke(new Action(() => { this.StartOverAt(node); }));
                return;
            }
            while (_nodes.Count > 1) _nodes.Pop();
            IsStartingOver = true;
            await TryStepToNode(node, WizardDirection.StartOver);
            IsStartingOver = false;
            LastActiveNode = null;
        }


        /// <summary>
        /// Steps the state machine to a specified specified node, if not already node, goes to the next node.
        /// </summary>
        /// <param name="nextNode">Node of where to navigate to</param>
        /// <param name="direction"><see cref="WizardDirection"/> of navigation combined with handling.</param>
        /// <returns>True if navigation to node succeeded</returns>
        private async Task<bool> TryStepToNode(IMugenStateMachineNode nextNode, WizardDirection direction)
        {
            // Overlapping requests are refused rather than queued, so a second click during an
            // async hook returns false.
            if (IsNavigating)
                return false;

            IsNavigating = true;
            try
            {
                // leaving node ...
                if (CurrentNode != null)
                {
                    // The current node may veto leaving; no state has changed yet, so nothing
                    // needs undoing.
                    if (!await CurrentNode.OnExitingNode(direction))
                    {
                        return false;
                    }
                }

                // auto generate the nextNode if it's null
                if (nextNode == null)
                {
                    // CurrentNode is only null here on the first entry, when Initialize always
                    // passes a node.
                    nextNode = CurrentNode.GetNextStep();
                }

                if (nextNode == null)
                {
                    return false;
                }

                var lastPositionBackup = LastActiveNode;
                // Set before OnEnteringNode so the entering node can see where it came from;
                // restored below if entry is refused.
                LastActiveNode = CurrentNode;
                nextNode.ParentStateMachine = this;
                if (await nextNode.OnEnteringNode(direction))
                {
                    // Exit and entered notifications are sent only after CurrentNode switches, so
                    // handlers observe the new state.
                    CurrentNode = nextNode;

                    if (LastActiveNode != null)
                    {
                        LastActiveNode.OnNodeExit(direction);
                    }

                    CurrentNode.OnNodeEntered(direction);
                    // Raised again even though the setter raises it, since the setter skips
                    // notification when the same node is re-entered.
                    OnPropertyChanged("CurrentNode");
                    return true;
                }
                else
                {
                    LastActiveNode = lastPositionBackup;
                    return false;
                }
            }
            finally
            {
                IsNavigating = false;
            }
        }

        public WizardFlow Flow
        {
            get
            {
                // To fix a converter race condition when exiting from installing to login flow,
                // return null when the current node is null.
                if (CurrentNode == null || this._flow == null)
                {
                    return null;
                }
                return this._flow;
            }
            set { SetProperty(ref _flow, value); }
        }

        public int FlowIndex
        {
            get
            {
                if (Flow != null)
                    return Flow.GetStepIndex(CurrentNode as WizardControlViewModelBase);

                return -1;
            }
        }
    };
}
