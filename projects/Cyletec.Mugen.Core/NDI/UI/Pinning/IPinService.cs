using System.Threading.Tasks;

namespace Cyletec.NDI.UI.Pinning
{
    /// <summary>
    /// Manages the list of pins.
    /// </summary>
    public interface IPinService
    {
        /// <summary>
        /// Creates a pin and adds it to the list of pins if it is not already a pin.
        /// </summary>
        /// <param name="pin">The pin to attempt to add.</param>
        void Pin(Pin pin);

        /// <summary>
        /// Removes a pin from the list of pins if it exists.
        /// </summary>
        /// <param name="pin">The pin to attempt to remove.</param>
        void Unpin(Pin pin);

        /// <summary>
        /// Removes all pins.
        /// </summary>
        void UnpinAll();

        /// <summary>
        /// Removes the pins that are no longer valid.
        /// </summary>
        void UnpinInvalidPins();

        /// <summary>
        /// Launches the given pin.
        /// </summary>
        Task LaunchPinAsync(Pin pin);

        /// <summary>
        /// Gets the list of pins as an IReadOnlyObservableCollection so that
        /// it can be bound to in XAML.
        /// </summary>
        NDIReadOnlyObservableCollection<Pin> Pins { get; }
    }
}
