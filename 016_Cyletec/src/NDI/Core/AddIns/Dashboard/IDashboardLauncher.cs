/*
 * Launches a dashboard item asynchronously within a given environment.
 */
using System.Threading.Tasks;
using Cyletec.Mugen;

namespace Cyletec.NDI.Core.AddIns.Dashboard {
    public interface IDashboardLauncher {
        Task LaunchAsync(DashboardItem item, IEnvironmentInfo environment);
    }
}
