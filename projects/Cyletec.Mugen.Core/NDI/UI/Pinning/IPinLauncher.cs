using System.Threading.Tasks;

namespace Cyletec.NDI.UI.Pinning
{
    /// <summary>
    /// Interface for how pinned items are launched.
    /// </summary>
    public interface IPinLauncher
    {
        /// <summary>
        /// LaunchAsync starts a pin; IsPinValid checks whether the pin can still be launched.
        /// </summary>
        Task LaunchAsync(Pin pin);
        Task<bool> IsPinValid(Pin pin);
    }
}
