using System.Threading.Tasks;

namespace Cyletec.NDI.UI.Pinning
{
    /// <summary>
    /// Service to handle the pins.
    /// </summary>
    public interface IPinService
    {
        /// <summary>
        /// Pins the pin.
        /// </summary>
        /// <param name="pin">The pin.</param>
        void Pin(Pin pin);

        /// <summary>
        /// Unpins the pin.
        /// </summary>
        /// <param name="pin">The pin.</param>
        void Unpin(Pin pin);

        /// <summary>
        /// Unpins all the pins, basically allowing the user to clear the work in progress.
        /// </summary>
        void UnpinAll();

        /// <summary>
        /// Unpins the invalid pins.
        /// </summary>
        void UnpinInvalidPins();

        /// <summary>
        /// Launches the pin asynchronous.
        /// </summary>
        /// <param name="pin">The pin.</param>
        /// <returns> The task which handles successful pin launch or failure handling.</returns>
        Task LaunchPinAsync(Pin pin);

        /// <summary>
        /// Gets the pins.
        /// </summary>
        /// <value>
        /// The pins.
        /// </value>
        NDISynchronizedReadOnlyObservableCollection<Pin> Pins { get; }
    }
}
