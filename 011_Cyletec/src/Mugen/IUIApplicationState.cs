using System.Threading;
using Cyletec.NDI.UI.Dialogs;
using System;
using System.Threading.Tasks;

namespace Cyletec.Mugen {
	/// <summary>
	/// Adds UI thread context and dialogs to the shared state.
	/// </summary>
	public interface IUIApplicationState : IApplicationState {
		/// <summary>
		/// Gets the synchronization context.
		/// </summary>
		/// <value>The synchronization context.</value>
		SynchronizationContext Context { get; }
		bool CanEnableSettings(IMugenStateMachineNode currentNode);
		Task<PopupResult> ShowCancelDialog();
		/// <summary>
		/// Can show up to three popups in a row before the settings panel.
		/// </summary>
		Task<PopupResult> ShowSettingsDialog();

		/// <summary>
		/// Middleman UICultureChanged, notify any bindings that may have been altered by changing a UI Culture
		/// </summary>
		event EventHandler UICultureChanged;
	}
}
