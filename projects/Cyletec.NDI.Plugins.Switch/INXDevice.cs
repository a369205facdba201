// The Switch device contract (missing from the tree): the network unit (NXSDEV) and the
// USB unit (NXEDEV) both carry a serial number.
using Cyletec.Mugen;

namespace Cyletec.NDI.Plugins.NX
{
    public interface INXDevice : IDevice
    {
        string Serial { get; }
    }
}
