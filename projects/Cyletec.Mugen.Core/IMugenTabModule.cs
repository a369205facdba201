using System;

namespace Cyletec.Mugen
{
    /// <summary>A module shown as a tab in the main window.</summary>
    public interface IMugenTabModule : IDisposable
    {
        /// <summary>
        /// A tab module shown in the main window.
        /// </summary>
        string Header { get; }

        string Description { get; }

        string TabIconPath { get; }

        /// <summary>
        /// Tabs are ordered by this value.
        /// </summary>
        uint TabPreferredOrder { get; }

        /// <summary>
        /// CreateTabContent builds the tab's content; StartOnNode gives the node the tab opens on.
        /// </summary>
        StateMachineViewModelBase CreateTabContent();

        StateMachineViewModelBase StartOnNode();
    }
}
