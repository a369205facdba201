using System.Collections.Generic;
using System.Threading.Tasks;
using Cyletec.NDI.UI.Pinning;
using Cyletec.Mugen;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
    /// <summary>
    /// Registers dashboard groups and items per release, looks them up, and launches items.
    /// </summary>
    public interface IDashboardService
    {
        /// <summary>
        /// Groups and items are added per release; GetGroupsForRelease and GetItemsForGroup read
        /// them back.
        /// </summary>
        void AddGroupToRelease(DashboardGroup group, IRelease release);
        void AddItemToRelease(DashboardItem item, IRelease release);

        /// <summary>
        /// Returns list of dashboard groups registered for a release
        /// </summary>
        /// <param name="release">release</param>
        /// <returns>a list of dashboard group </returns>
        IEnumerable<DashboardGroup> GetGroupsForRelease(IRelease release);

        /// <summary>
        /// Returns list of dashboard items of a group for specific release
        /// </summary>
        /// <param name="release">release</param>
        /// <param name="group">release group </param>
        /// <returns>a list of dashboard item </returns>
        IEnumerable<DashboardItem> GetItemsForGroup(IRelease release, DashboardGroup group);

        /// <summary>
        /// Return Dashboard Group by the group name
        /// </summary>
        /// <param name="groupName">group name</param>
        DashboardGroup GetGroupByName(string groupName);

        /// <summary>
        /// launch the item in its proper manner.
        /// </summary>
        Task LaunchItemAsync(DashboardItem item, IEnvironmentInfo enviornment);
    }
}
