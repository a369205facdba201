/*
 * Returns the pin launcher for a launcher type given by name.
 */
using Cyletec.NDI.UI.Pinning;

namespace Cyletec.NDI.UI.Pinning
{
    public interface IPinLauncherFactory
    {
        IPinLauncher GetLauncher(string launcherType);
    }
}
