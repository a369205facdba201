/*
 * Wizard navigation engine. It keeps a current node, the node just left, and a stack of earlier
 * nodes used for going back. Every move passes through TryStepToNodeAsync: the current node is
 * asked to allow the exit, the target is asked to accept the entry, and then the nodes are swapped
 * and their exit and entered hooks run, with a busy flag, wait cursor and completion task wrapped
 * around the step. Forward moves push the previous node only after a successful step, and back
 * moves pop only after one. Initialize must run first, because public navigation throws while the
 * machine is stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Mvvm;
using Cyletec.NDI.UI;
using Cyletec.NDI.UI.Dialogs;

namespace Cyletec.Mugen
{
    public class MugenStateMachine : BindableBase, IMugenStateMachine
    {
        private WizardFlow _flow;
        private bool _isNavigating;

        private readonly IMouseService _mouseService;
        /// <summary>
        /// A new source is created at the start of each step and completed at its end; WaitAsync
        /// hands out the current one.
        /// </summary>
        private TaskCompletionSource<bool> _navigationCompletionSource;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IMessageDispatcher _messageDispatcher;
        private IMugenStateMachineNode _rootNode;
        private IMugenStateMachineNode _currentNode;

        /// <summary>
        /// Nodes left by forward moves, newest on top. The current node is not on the stack.
        /// </summary>
        private readonly Stack<IMugenStateMachineNode> _nodes = new Stack<IMugenStateMachineNode>();

        public MugenStateMachine(IMouseService mouseService, IViewModelFactory viewModelFactory, IMessageDispatcher messageDispatcher)
        {
            IsStateMachineRunning = false;
            _mouseService = mouseService;
            _viewModelFactory = viewModelFactory;
            _messageDispatcher = messageDispatcher;
        }

        #region Properties

        public static IMugenStateMachine Instance { get; private set; }

        /// <summary>
        /// Building a stack from another stack enumerates from the top, so the returned copy holds
        /// the same nodes with the oldest on top.
        /// </summary>
        public Stack<IMugenStateMachineNode> VisitedNodes => new Stack<IMugenStateMachineNode>(_nodes);

        public bool IsStateMachineRunning { get; private set; }

        public IMugenStateMachineNode RootNode
        {
            get => _rootNode;
            private set
            {
                if (value == _rootNode)
                {
                    return;
                }
                _rootNode = value;
            }
        }

        public IMugenStateMachineNode CurrentNode
        {
            get => _currentNode;
            private set
            {
                if (value == _currentNode)
                {
                    return;
                }

                _currentNode = value;
                if (_currentNode == null)
                {
                    return;
                }

                // Whenever a node becomes current, it gets this machine as its parent and its view
                // type is registered for its class.
                _currentNode.ParentStateMachine = this;
                ViewTemplates.RegisterTemplate(_currentNode.GetType(), _currentNode.ViewTypeName);

                OnPropertyChanged(nameof(CurrentNode));
            }
        }

        public IMugenStateMachineNode LastActiveNode { get; private set; }
        public IView ContainingView { get; set; }

        public bool CanGoPrevious
        {
            get
            {
                if (!IsStateMachineRunning || CurrentNode == null)
                {
                    return false;
                }
                // Going back needs a stacked node. At the root, or right after StartOver, the
                // stack is empty and this is false.
                return _nodes.Any() && CurrentNode.CanGoPrevious;
            }
        }

        public bool CanGoNext
        {
            get
            {
                if (!IsStateMachineRunning || CurrentNode == null)
                {
                    return false;
                }
                return CurrentNode.CanGoNext;
            }
        }

        #endregion Properties

        public event Action<IMugenStateMachine> StateMachineStopping;

        #region Methods

        #region Start / Stop

        public async void Initialize(IMugenStateMachineNode InitialNode)
        {
            if (IsStateMachineRunning)
            {
                return;
            }

            IsStateMachineRunning = true;
            _rootNode = InitialNode ?? throw new ArgumentNullException();

            if (!await TryStepToNodeAsync(InitialNode, WizardDirection.Next))
            {
                // A root that refuses entry throws here, and Instance is published only after the
                // first step succeeds.
                throw new MugenException(Localization.InstallerViewModel_InvalidStateMachineRoot);
            }

            Instance = this;
        }

        public void StopStateMachine()
        {
            if (!IsStateMachineRunning)
            {
                return;
            }

            // Subscribers run while CurrentNode is still set.
            StateMachineStopping?.Invoke(this);

            CurrentNode = null;
            LastActiveNode = null;
            IsStateMachineRunning = false;
        }

        #endregion Start / Stop

        #region Navigation

        private void StartNavigation()
        {
            _mouseService.SetWaitCursor();
            IsNavigating = true;
            // WaitAsync callers get the task of the step in progress, or of the last step that
            // finished.
            _navigationCompletionSource = new TaskCompletionSource<bool>();
        }

        private void EndNavigation()
        {
            _mouseService.ClearCursor();
            IsNavigating = false;
            _navigationCompletionSource?.SetResult(true);
        }

        public Task<bool> TryGoPreviousAsync()
        {
            if (!IsStateMachineRunning)
            {
                throw new InvalidOperationException();
            }

            if (!CanGoPrevious)
            {
                return Task.FromResult(false);
            }

            // The node is popped only after a successful step, so a rejected step leaves it on
            // the stack.
            return TryStepBackAsync();
        }

        private async Task<bool> TryStepBackAsync()
        {
            if (!await TryStepToNodeAsync(_nodes.Peek(), WizardDirection.Back))
            {
                return false;
            }

            _nodes.Pop();
            return true;
        }

        public Task WaitAsync()
        {
            // Before any navigation there is no source, so an already completed task is returned.
            return _navigationCompletionSource?.Task ?? Task.FromResult(true);
        }

        public bool IsStartingOver { get; private set; }

        /// <summary>
        ///     IsNavigating
        /// </summary>
        public bool IsNavigating
        {
            get => _isNavigating;
            private set => SetProperty(ref _isNavigating, value);
        }

        public Task<bool> TryGoNextAsync<TViewModel>() where TViewModel : IMugenStateMachineNode
        {
            var nextStep = _viewModelFactory.GetWizardNode<TViewModel>();
            return TryGoNextAsync(nextStep);
        }

        public Task<bool> TryGoNextAsync(Type wizardNodeType)
        {
            if (!_viewModelFactory.TryGetWizardNode(wizardNodeType, out var node))
            {
                return Task.FromResult(false);
            }

            return TryGoNextAsync(node);
        }

        public async Task<bool> TryGoNextAsync(IMugenStateMachineNode nextNode = null)
        {
            if (!IsStateMachineRunning)
            {
                throw new InvalidOperationException();
            }

            try
            {
                // CanGoNext is also false when the machine is stopped or no node is current.
                if (!CanGoNext)
                {
                    return false;
                }

                if (CurrentNode.IsFinalStep)
                {
                    // On a final step nothing is pushed. With no node given and no next step, the
                    // wizard restarts at the root; otherwise it restarts at that node. Both
                    // branches report true.
                    nextNode = nextNode ?? CurrentNode.GetNextStep();
                    if (nextNode == null)
                    {
                        await StartOver();
                    }
                    else
                    {
                        StartOverAtAsync(nextNode);
                    }

                    return true;
                }

                var previousStep = CurrentNode;
                if (await TryStepToNodeAsync(nextNode, WizardDirection.Next))
                {
                    // The node being left is pushed only when the step succeeded, so a refused
                    // step leaves the back history unchanged.
                    _nodes.Push(previousStep);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // An exception from the step is shown to the user and the call reports false.
                await _messageDispatcher.ShowError(ex);
            }

            return false;
        }

        public Task<bool> TryGoToAsync(IMugenStateMachineNode Destination)
        {
            if (!IsStateMachineRunning)
            {
                throw new InvalidOperationException();
            }

            // This takes the same path as Next: the node being left is pushed, and a final current
            // step restarts the wizard instead.
            return TryGoNextAsync(Destination);
        }

        public async Task StartOver()
        {
            // Restarts run on the UI thread; a call from any other thread is re-posted there.
            if (WpfHost.IsOffUiThread)
            {
                await WpfHost.InvokeAsync(new Action(async () => { await StartOver(); }));
                return;
            }

            // The flow and the back history are cleared before the step, so the root begins a
            // fresh run.
            Flow = null;
            _nodes.Clear();

            // IsStartingOver is true only while this step runs, so node hooks can tell a restart
            // from normal navigation.
            IsStartingOver = true;
            await TryStepToNodeAsync(RootNode, WizardDirection.Home);
            IsStartingOver = false;
            LastActiveNode = null;
        }

        public async Task StartOverAtAsync(IMugenStateMachineNode node)
        {
            // Start over at a specified wizard screen

            while (_nodes.Count > 1)
            {
                // Only the bottom, earliest-pushed node survives. For example, a stack of root, A,
                // B, C ends holding only root, so Back from the new node leads there.
                _nodes.Pop();
            }

            IsStartingOver = true;
            await TryStepToNodeAsync(node, WizardDirection.Home);
            IsStartingOver = false;
            LastActiveNode = null;
        }

        private async Task<bool> TryStepToNodeAsync(IMugenStateMachineNode nextNode, WizardDirection direction)
        {
            // A step that is already running makes a second one fail at once instead of waiting
            // for it.
            if (IsNavigating)
            {
                return false;
            }

            StartNavigation();

            try
            {
                // The current node can veto leaving. On the first step no node is current, so
                // there is nothing to ask.
                if (CurrentNode != null && !await CurrentNode.OnExitingNode(direction))
                {
                    return false;
                }

                // A null target means the current node chooses its own successor.
                nextNode = nextNode ?? CurrentNode.GetNextStep();
                if (nextNode == null)
                {
                    return false;
                }

                // LastActiveNode is moved before entry, so the target's OnEnteringNode can read it
                // from the parent. A refused entry restores the previous value.
                var lastPositionBackup = LastActiveNode;
                LastActiveNode = CurrentNode;
                nextNode.ParentStateMachine = this;

                if (!await nextNode.OnEnteringNode(direction))
                {
                    LastActiveNode = lastPositionBackup;
                    return false;
                }

                // Order matters here: the new node becomes current before the old one gets
                // OnNodeExit, and OnNodeEntered runs last.
                CurrentNode = nextNode;
                LastActiveNode?.OnNodeExit(direction);

                CurrentNode.OnNodeEntered(direction);

                // Raised again because the CurrentNode setter skips notification when the node is
                // unchanged, e.g. on a restart onto the node already shown.
                OnPropertyChanged(nameof(CurrentNode));

                return true;
            }
            finally
            {
                // Runs on every path after StartNavigation, including vetoes and exceptions, so
                // the busy flag and the cursor are reset and waiters are released.
                EndNavigation();
            }
        }

        #endregion Navigation

        #region Flows

        public WizardFlow Flow
        {
            get
            {
                // Flow reads as null while no node is current, even if a flow is stored.
                if (CurrentNode == null || _flow == null)
                {
                    return null;
                }
                return _flow;
            }
            set => SetProperty(ref _flow, value);
        }

        /// <summary>
        /// -1 when there is no flow; otherwise the index the flow reports for the current node's
        /// type.
        /// </summary>
        public int FlowIndex => Flow?.GetStepIndex(CurrentNode.GetType()) ?? -1;

        #endregion Flows

        #endregion Methods
    }
}
