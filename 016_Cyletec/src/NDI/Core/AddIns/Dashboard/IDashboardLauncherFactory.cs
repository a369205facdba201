/*
 * Resolves a dashboard launcher from a name string.
 */
namespace Cyletec.NDI.Core.AddIns.Dashboard {
    public interface IDashboardLauncherFactory {
        IDashboardLauncher GetLauncher(string name);
    }
}
