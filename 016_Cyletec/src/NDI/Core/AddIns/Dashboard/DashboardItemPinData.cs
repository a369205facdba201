/*
 * Holds what a dashboard pin stores as JSON. That is the environment's name and root, the item
 * type, the command and its arguments, the release id and the item id. The hardware variant adds a
 * serial number.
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

        //This is actually the release/package Id
        public Guid ReleaseId { get; set; }

        public Guid Id { get; set; }
    }

    public class DashboardHardwareItemPinData : DashboardItemPinData
    {
        public string SerialNumber { get; set; }
    }
}
