using Cyletec.Mugen;
using Cyletec.NDI.Core.AddIns.Dashboard;
using System.Threading.Tasks;

namespace Cyletec.NDI.Core.AddIns.Dashboard
{
    /// <summary>
    /// Returns the launcher registered under the given name.
    /// </summary>
    public interface IDashboardLauncherFactory
    {
        IDashboardLauncher GetLauncher(string name);
    }

    /// <summary>
    /// Runs a dashboard item for a given environment.
    /// </summary>
    public interface IDashboardLauncher
    {
        /// <summary>
        /// This executes a Dashboard Item and must account for all relavant results.
        /// </summary>
        /// <param name="item"></param>
        Task LaunchAsync(DashboardItem item, IEnvironmentInfo environment);
    }
}
