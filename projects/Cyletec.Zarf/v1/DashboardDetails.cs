using System;
using ProtoBuf;

namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// Extra display data, used only when a command also registers with the dashboard.
    /// </summary>
    [ProtoContract]
    public class DashboardDetails
    {
        /// <summary>
        /// Group key used to bundle commands together, kept separate from the localized
        /// GroupDisplayName.
        /// </summary>
        [ProtoMember(1)]
        public String GroupName { get; set; }

        // Pretty name to show on the overview page for this group (e.g. "Switch Firmware Version 1.3", "Internet Browser version 3.0", etc.)
        [ProtoMember(2)]
        public DualText GroupDisplayName { get; set; }

        // Icon which should be rendered together with the group name/display name, on the overview page of the dashboard
        [ProtoMember(3)]
        public string Icon { get; set; }

        // A sentence relating to this particular command (e.g. "Installing motherboard driver", "Configuring NTP Servers")
        [ProtoMember(4)]
        public DualText DisplayText { get; set; }
    }
}
