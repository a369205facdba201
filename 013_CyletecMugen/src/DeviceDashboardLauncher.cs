/*
 * Starts the hardware wizard from a dashboard item by asking the injected state machine to move to
 * the first node of the hardware flow; the item and environment arguments are ignored.
 */
using Cyletec.Mugen;
using Cyletec.NDI.Core.AddIns.Dashboard;
using System.Linq;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public class DeviceDashboardLauncher : IDashboardLauncher
    {
        private readonly IMugenStateMachine _stateMachine;

        public DeviceDashboardLauncher(IMugenStateMachine stateMachine)
        {
            _stateMachine = stateMachine;
        }

        public async Task LaunchAsync(DashboardItem item, IEnvironmentInfo environment)
        {
            await _stateMachine.TryGoNextAsync(WizardFlows.HardwareFlow.First());
        }
    }
}
