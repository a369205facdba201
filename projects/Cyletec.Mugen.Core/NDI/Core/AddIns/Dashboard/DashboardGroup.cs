/*
 * Display-text model naming a dashboard group and its icon.
 */
using Cyletec.Mugen;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
    public class DashboardGroup : DisplayTextBase
    {
        public string Name { get; set; }
        public string Icon { get; set; }
    }
}
