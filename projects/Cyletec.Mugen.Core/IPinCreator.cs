/*
 * A factory returns a pin creator by name, and a creator asynchronously builds a Pin from a
 * dashboard item and an environment.
 */
using Cyletec.NDI.Core.AddIns.Dashboard;
using Cyletec.NDI.UI.Pinning;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public interface IPinCreatorFactory
    {
        IPinCreator GetPinCreator(string name);
    }

    public interface IPinCreator
    {
        Task<Pin> CreatePinAsync(DashboardItem dashboardItem, IEnvironmentInfo environment);
    }
}
