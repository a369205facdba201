/*
 * Display-text model for one dashboard entry: its id, item type, command specifier with arguments,
 * owning group name and related release.
 */
using System;
using System.Collections.Generic;
using Cyletec.Mugen;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
    public class DashboardItem : DisplayTextBase
    {
        public Guid Id { get; set; }
        public string ItemType { get; set; }
        public string CmdSpecifier { get; set; }
        public IList<string> Args { get; set; }
        public string GroupName { get; set; }
        public IRelease Release { get; set; }
    }
}
