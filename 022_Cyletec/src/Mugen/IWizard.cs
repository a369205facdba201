using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Cyletec.NDI.UI;

namespace Cyletec.Mugen
{
	#region enums

	/// <summary>
	/// Use this enum to indicate the direction the wizard is navigating
	/// </summary>
	public enum WizardDirection { Next, Back, Home };

	#endregion enums

	#region delegates and event args
	/// <summary>
	/// Handler for an IWizard event which allows other parties to prevent the action represented by the event
	/// provided that the event indicates that the action may be prevented
	/// </summary>
	/// <param name="e">the context object for the event</param>
	public delegate void PreventableChangeEvent(PreventableChangeEventArgs e);

	/// <summary>
	/// Handler for any IWizard event to which parties may respond but must do if the originating IWizard instance were to have a strong dependency on the responding objects
	/// </summary>
	public delegate void PreventableChangeOccurredEvent();

	/// <summary>
	/// Handler for any IWizard event normally handled by the UI to we remain decoupled from those objects
	/// </summary>
	public delegate void NodeChangedHandler();

	/// <summary>
	/// Handler for the IWizard StopChanged event
	/// </summary>
	public delegate void StateMachineStopHandler(IMugenStateMachine TheStateMachine);

	/// <summary>
	/// Handler for the shutdown of the application
	/// </summary>
	public delegate void ShuttingDownEventHandler();

    /// <summary>
    /// Event handler for IMugenTabModule
    /// </summary>
    /// <param name="NewValue">Can user change between wizard tabs</param>
    public delegate void CanUserChangeTabsChangedEventHandler(bool NewValue);
	#endregion delegates and event args


	#region interfaces

	#region IWizard

	/// <summary>
	/// Method for a Mugen state machine responsible for coordinating the flow of views (and by applicationtion logic extension, their view models).
	/// </summary>
	public interface IMugenStateMachine : INotifyPropertyChanged
	{
		#region properties

		/// <summary>
		/// Gets a Stack storing the IStateMachineNodes that the state machine has visited
		/// </summary>
		Stack<IMugenStateMachineNode> VisitedNodes { get; }

		/// <summary>
		/// Gets or sets the wizard flow (lead wizard UI into various control/workflow)
		/// </summary>
		WizardFlow Flow { get; set; }

		/// <summary>
		/// Gets a value indicating whether gets if the state machine is running
		/// </summary>
		bool IsStateMachineRunning { get; }

		/// <summary>
		/// Gets a value indicating whether this is navigating between nodes within the state machine
		/// </summary>
		bool IsNavigating { get; }

		/// <summary>
		/// Gets Root Node of the State Machine
		/// </summary>
		IMugenStateMachineNode RootNode { get; }

		/// <summary>
		/// Gets the current state machine node -- 
		/// better known as the selected node if IsStateMachineRunning == false
		/// </summary>
		IMugenStateMachineNode CurrentNode { get; }

		/// <summary>
		/// Gets the last active state machine node.
		/// </summary>
		/// <remarks>
		/// Two user scenarios will make CurrentNode != null and LastActiveNode == null
		/// 1. user launch a new instance of wizard then decided not to sign-in
		/// 2. user go back to previous sign-in session when he/she had invalid credentials
		/// </remarks>
		IMugenStateMachineNode LastActiveNode { get; }

		/// <summary>
		/// Gets the containing UserControl this wizard uses to give the user
		/// a UI to navigate the various views within this wizard
		/// </summary>
		IView ContainingView { get; }

		/// <summary>
		/// Gets a value indicating whether _can_ we go to the node we were responsible for "visiting" earlier including any custom validation
		/// Doesn't mean yes; maybe there aren't any or the list is empty
		/// </summary>
		bool CanGoPrevious { get; }

		/// <summary>
		/// Gets a value indicating whether _can_ we go to the next node in our Next. Doesn't mean there is a Next
		/// </summary>
		bool CanGoNext { get; }

		/// <summary>
		/// Gets a value indicating whether the wizard is restarting it's flow.
		/// Used to disable the back flow of the wizard while restarting the flow
		/// </summary>
		bool IsStartingOver { get; }
		#endregion properties

		#region methods

		/// <summary>
		/// Stop state machine. 
		/// </summary>
		void StopStateMachine();

		/// <summary>
		/// Try to navigate to the Previous Step in Wizard Flow.  Result expected from user code via Begin/EndWizardPrevious which can cancel back.
		/// </summary>
		/// <returns>returningTask</returns>
		Task<bool> TryGoPreviousAsync();

		/// <summary>
		/// Try to navigate to the Next Step in the Wizard Flow. Result expected from user code via Begin/EndWizardNext.
		/// To hook back into the wizard from embedded user controls.
		/// Add <c>(this.Parent as IMugenStateMachine).TryGoNextAsync()</c> as event handler in user control.
		/// for example:
		/// <code>
		/// Button_Click
		/// {
		///     await (this.Parent as IMugenStateMachine).TryGoNextAsync();
		///     MessageBox.Show($"{this}Next, this will be called after all state transition is done.");
		/// }
		/// </code>
		/// </summary>
		/// <param name="nextNode">The node we would like to get to next, default to <c>null</c></param>
		/// <returns>returningTask</returns>
		Task<bool> TryGoNextAsync(IMugenStateMachineNode nextNode = null);

		/// <summary>
		/// Try to navigate to the specified Step at any index in Wizard Flow.  
		/// Result expected from user code via Begin/EndWizardGoto which can cancel going to the step.
		/// </summary>
		/// <param name="Destination">IMugenStateMachineNode</param>
		/// <returns>Task</returns>
		Task<bool> TryGoToAsync(IMugenStateMachineNode Destination);

		/// <summary>
		/// start the wizard at the top again with all new parameters
		/// </summary>
		void StartOver();

		/// <summary>
		/// start the wizard over at the given node
		/// </summary>
		/// <param name="node">node</param>
		void StartOverAt(IMugenStateMachineNode node);

		#endregion methods
	}

	#endregion IWizard

	#region IWizardNode

	/// <summary>
	/// Interface a use for your wizard nodes (views)
	/// </summary>
	public interface IMugenStateMachineNode
	{
		#region properties

		/// <summary>
		/// Gets a value indicating whether whether this node can initiate the wizard to navigate to a previously-visited node.  Does not mean that the previous node exists or validation is satisfied
		/// </summary>
		bool CanGoPrevious { get; }

		/// <summary>
		/// Gets a value indicating whether whether this node can initiate the wizard to navigate to the next node in the Next property
		/// List. Does not mean that the next node exists or validation is satisfied
		/// </summary>
		bool CanGoNext { get; }

		/// <summary>
		/// Gets a value indicating whether whether or not the current state allows changing the signin settings
		/// </summary>
		bool CanChangeSignin { get; }

		/// <summary>
		/// Gets the Type of View the Tab Control should select when user selects this tab
		/// </summary>
		string ViewTypeName { get; }

		/// <summary>
		/// Gets or sets Ref/Ptr to the Object owning this state (StateMachine) 
		/// </summary>
		IMugenStateMachine ParentStateMachine { get; set; }

		/// <summary>
		/// Gets or sets Ref/Ptr to node upstream of us (Node I must fly through to get to higher states)
		/// </summary>
		IMugenStateMachineNode ParentNode { get; set; }
		#endregion properties

		#region methods
		/// <summary>
		/// Returns a node to which we shepherd the wizard to navigate.  This method is reserved for custom logic that determines Workflow.
		/// </summary>
		/// <returns>the next step in our flow as the node we'd like to navigate to</returns>
		IMugenStateMachineNode GetNextStep();

		/// <summary>
		/// Allows the node to prepare to be navigated to during a navigation operation
		/// </summary>
		/// <param name="direction">direction of navigation</param>
		/// <returns>true if ok to enter this node; false to prevent entering this node and abort navigation into this state</returns>
		Task<bool> OnEnteringNode(WizardDirection direction);

		/// <summary>
		/// Hook for the node to execute code upon navigation to it (if the preparation in this.OnEnteringNode was successful)
		/// </summary>
		/// <param name="direction">direction of navigation</param>
		void OnNodeEntered(WizardDirection direction);

		/// <summary>
		/// Perform any operations needed to exit this state including validation of current data and any user confirmations of actions.
		/// </summary>
		/// <param name="direction">direction of navigation</param>
		/// <returns>true to allow the wizard to continue navigating away from this node; false to cancel the navigation</returns>
		Task<bool> OnExitingNode(WizardDirection direction);

		/// <summary>
		/// Hook for us to take actions upon exit of this state but after we're committed to navigating away from it
		/// </summary>
		/// <param name="direction">direction of navigation</param>
		void OnNodeExit(WizardDirection direction);

		/// <summary>
		/// Gets a value indicating whether flow for this wizard is complete acquisition of the desired environment/content.  
		/// Allows us to stop the flow so that on launch, we don't mark a completed wizard flow as "current"
		/// </summary>
		bool IsFinalStep { get; }

		/// <summary>
		/// Gets a value indicating whether moving back to a wizard tab that has RequireStartOverOnSignin as true should invoke the start over action.
		/// </summary>
		bool RequireStartOverOnSignIn { get; }
		#endregion methods
	}

	#endregion IWizardNode

	#region IWizardModule

	/// <summary>
	/// An interface that defines a MEF Wizard Module.
	/// </summary>
	[InheritedExport(typeof(IMugenTabModule))]
	public interface IMugenTabModule
	{
		#region properties

		/// <summary>
		/// Gets wizard module header parameter
		/// </summary>
		string TabHeader { get; }

		/// <summary>
		/// Gets wizard module description
		/// </summary>
		string TabDescription { get; }

		/// <summary>
		/// Gets wizard icon path
		/// </summary>
		string TabIconPath { get; }

		/// <summary>
		/// Gets wizard module order
		/// </summary>
		uint TabPreferredOrder { get; }
		#endregion properties

		#region methods

		/// <summary>
		/// Initializes the tab module with the appropriate objects for registration and services.
		/// </summary>
		/// <param name="unityContainer">The Unity container used for resolving objects.</param>
		void InitializeModule(Microsoft.Practices.Unity.IUnityContainer unityContainer);

		/// <summary>
		/// Shutsdown the Tab Module.
		/// </summary>
		void ShutdownModule();

		/// <summary>
		/// Creates the initial view model for each tab module.
		/// </summary>
		/// <returns>The initialized View Model.</returns>
		StateMachineViewModelBase CreateTabContent();

		/// <summary>
		/// Creates the settings panel content associated with this tab module
		/// </summary>
		/// <returns>The initialized tab module settings tab control</returns>
		MugenTabModuleSettingsContent CreateSettingsContent();

		/// <summary>
		/// Creates the view model the tab module starts on.
		/// </summary>
		/// <returns>The start view model.</returns>
		StateMachineViewModelBase StartOnNode();

		#endregion methods
	}
	#endregion IWizardModule

	#region IWizardModuleSettings

	/// <summary>
	/// An Interface that defines the setting options that are displayed for each tab.
	/// </summary>
	public interface IMugenTabModuleSettings
	{
		#region methods

		/// <summary>
		/// Used to indicate that a settings request to getting focused
		/// was successful and that the setting has been given focus and
		/// and should not receive focus elsewhere (namely the tabcontrol). 
		/// Please note that it is assumed that this method will be called
		/// by callers of the FocusRequested method()
		/// </summary>
		void SetFocusRequestSuccessful();

		/// <summary>
		/// Unloads the settings and releases it from the settings panel.
		/// </summary>
		void Unload();

		/// <summary>
		/// Load the setting into current view
		/// </summary>
		void Load();

		/// <summary>
		/// Validate the settings.
		/// </summary>
		/// <returns>true if settings is valid</returns>
		Task<bool> ValidateModuleSettings();

		/// <summary>
		/// Save the tab's specific settings.
		/// </summary>
		void SaveModuleSettings();

		#endregion methods

		#region properties

		/// <summary>
		/// Gets a value indicating whether defines whether or not a tab can be navigated to
		/// </summary>
		bool IsEnabled { get; }

		/// <summary>
		/// Gets the tooltip for the tab; if the tab is disabled, this describes why to the user
		/// </summary>
		string ToolTip { get; }

		/// <summary>
		/// Gets a value indicating whether some entity has requested that the tab (header) receive focus.
		/// Cleared during the routines of this.SetFocusRequestSuccessful()
		/// </summary>
		bool FocusRequested { get; }
		#endregion properties
	}

	#endregion IWizardModuleSettings

	#endregion interfaces
}
