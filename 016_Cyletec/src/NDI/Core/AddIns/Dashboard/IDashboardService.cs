/*
 * Attaches dashboard groups and items to releases and finds a group by name. It lists the groups
 * of a release and launches an item asynchronously in an environment.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyletec.Mugen;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
    public interface IDashboardService
    {
        void AddGroupToRelease(DashboardGroup group, IRelease release);
        void AddItemToRelease(DashboardItem item, IRelease release);
        IEnumerable<DashboardGroup> GetGroupsForRelease(IRelease release);
        /// <summary>
        /// Items are looked up by the pair of release and group, not by the group alone.
        /// </summary>
        IEnumerable<DashboardItem> GetItemsForGroup(IRelease release, DashboardGroup group);
        DashboardGroup GetGroupByName(string groupName);
        Task LaunchItemAsync(DashboardItem item, IEnvironmentInfo enviornment);
    }
}
