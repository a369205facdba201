using System.Threading.Tasks;

namespace Cyletec.NDI.UI.Pinning
{
    /// <summary>
    /// Defines the facilities needed to handle launching a kind of pin item.
    /// </summary>
    public interface IPinLauncher
    {
        /// <summary>
        /// Launches the pin given.
        /// </summary>
        /// <param name="pin">The pin to launch.</param>
        /// <returns>A task which completes when the launch fails or succeeds.</returns>
        Task LaunchAsync(Pin pin);

        /// <summary>
        /// Checks if the pin given is valid. It is generally recommended that all pins are checked prior to allowing
        /// the user to launch them.
        /// </summary>
        /// <param name="pin">The pin to check.</param>
        /// <returns>True if the pin can be launched as a pin, false otherwise.</returns>
        Task<bool> IsPinValid(Pin pin);
    }
}
