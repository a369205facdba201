/*
 * Lifts release-level dashboard queries to an environment by combining all of its installed
 * releases. Groups are deduplicated by name, keeping the first. Items are not deduplicated, so
 * matching items from two releases both appear.
 */
using Cyletec.Mugen;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
    public static class DashboardServiceExtensions
    {
        public static IEnumerable<DashboardGroup> GetGroupsForEnvironment(this IDashboardService service, IEnvironmentInfo environment)
        {
            return environment.InstalledReleases.SelectMany(service.GetGroupsForRelease).GroupBy(g => g.Name).Select(g => g.First());
        }

        public static IEnumerable<DashboardItem> GetItemsForGroup(this IDashboardService service, IEnvironmentInfo environment, DashboardGroup group)
        {
            return environment.InstalledReleases.SelectMany(r => service.GetItemsForGroup(r, group));
        }
    }
}
