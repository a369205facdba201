/*
 * Extends the per-release dashboard queries to a whole environment by walking its installed
 * releases. Groups are merged by name, and for each name the group from the first release that has
 * one is kept. Items from all releases are concatenated, so matching items from two releases both
 * appear.
 */
using System.Collections.Generic;
using System.Linq;
using Cyletec.Mugen;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
    public static class DashboardServiceExtensions
    {
        public static IEnumerable<DashboardGroup> GetGroupsForEnvironment(this IDashboardService service, IEnvironmentInfo environment)
        {
            return environment.InstalledReleases
                              .SelectMany(service.GetGroupsForRelease)
                              .GroupBy(g => g.Name)
                              .Select(g => g.First());
        }

        public static IEnumerable<DashboardItem> GetItemsForGroup(this IDashboardService service,
                                                                  IEnvironmentInfo environment, DashboardGroup group)
        {
            return environment.InstalledReleases
                              .SelectMany(r => service.GetItemsForGroup(r, group));
        }
    }
}
