using System.Net;

namespace Cyletec.NDI.Plugins.Shared
{
    /// <summary>
    /// Provides interface for a bridge device.
    /// </summary>
    public interface IBridgeDevice : Cyletec.Mugen.IDevice
    {
        /// <summary>
        /// Parses a device information transmission byte array.
        /// </summary>
        /// <param name="endPoint">IP address of sending device.</param>
        /// <param name="byteArray">Contents of received data.</param>
        /// <returns>True if the received data was a valid device information transmission, False if an incorrect transmission.</returns>
        bool TryParseDeviceInformation(IPAddress endPoint, byte[] byteArray);

        /// <summary>
        /// Retrieves and Sets IP Address.
        /// </summary>
        new IPAddress ipaddr { get; set; }
        /// <summary>
        /// Retrieves SDK version string.
        /// </summary>
        string sdkver_s { get; }

        /// <summary>
        /// Retreives and Sets the boot mode string.
        /// </summary>
        string bootmode_s { get; set; }

        /// <summary>
        /// Retreives and Sets a boolean representing boot mode.
        /// </summary>
        bool bootmode { get; set; }

        /// <summary>
        /// Retrieve firmware version array.
        /// </summary>
        int[] fwver { get; }

        /// <summary>
        /// Retrieves SDK version array.
        /// </summary>
        int[] sdkver { get; }
    }
}
