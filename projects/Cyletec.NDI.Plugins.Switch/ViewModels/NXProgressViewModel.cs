/*
 * Builds the status text for an NX device's potential version by checking its runtime type: a
 * concrete SDK version prints itself, while a set of potential versions shows its first target.
 */
using Cyletec.Mugen;
using Cyletec.NDI.UI.vms;
using System.Linq;

namespace Cyletec.NDI.Plugins.NX.ViewModels
{
    public class NXProgressViewModel(HardwareState hardwareState, DeviceFound deviceFound)
        : ProgressViewModelBase<INXDevice>(hardwareState, deviceFound)
    {
        protected override string GetStatusText(DevicePotentialVersion version)
        {
            if (version.version is NXSdkVersion concreteVersion)
            {
                return concreteVersion.ToString();
            }

            if (version.version is NXPotentialVersions potentialVersion)
            {
                // A null or empty target list yields the invalid text; otherwise only the first
                // target's Version is shown, even when several exist.
                if (potentialVersion.TargetVersions == null || !potentialVersion.TargetVersions.Any())
                {
                    return "invalid target version";
                }

                return potentialVersion.TargetVersions.First().Version;
            }

            // Any other version type ends up here.
            return "unknown version";
        }
    }
}
