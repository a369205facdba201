/*
 * Plain data for a pinned dashboard item, tying its command and arguments to an environment by
 * name and root and to a release by id. The hardware variant adds a serial number.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
    public class DashboardItemPinData
    {
        public string EnvironmentName { get; set; }

        public string EnvironmentRoot { get; set; }

        public string ItemType { get; set; }

        public string CmdSpecifier { get; set; }

        public IList<string> Args { get; set; }

        public Guid ReleaseId { get; set; }

        public Guid Id { get; set; }
    }

    public class DashboardHardwareItemPinData : DashboardItemPinData
    {
        public string SerialNumber { get; set; }
    }

}
