/*
 * Defines the dashboard model: an exception that carries only a message, a named group with an
 * icon, and an item. The item ties a command specifier, an argument list, an item type and a group
 * name to a release. Groups and items get their Japanese and English display text from
 * DisplayTextBase.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Unity;
using Cyletec.Mugen;
using Cyletec.Zarf.v1;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
    public class DashboardException : Exception
    {
        public DashboardException(string message)
            : base(message)
        {
        }
    }

    public class DashboardGroup : DisplayTextBase
    {
        public string Name { get; set; }

        public string Icon { get; set; }
    }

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
