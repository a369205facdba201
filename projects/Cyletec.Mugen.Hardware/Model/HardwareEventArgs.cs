// Event arguments of the plug-in callbacks (017 NDIHardware*EventHandler delegates), missing from the tree.
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Each report carries a progress value and only the devices found since the previous report,
    /// so a listener that wants every device of the search must gather the batches itself or read
    /// DiscoverResult.devices when the search completes.
    /// </summary>
    public class NDIHardwareDiscoverProgressEventArgs : EventArgs
    {
        public NDIHardwareDiscoverProgressEventArgs(int progress, IList<DeviceFound> devices)
        {
            Progress = progress;
            Devices = devices;
        }

        public int Progress { get; }
        /// <summary>The devices found since the last report.</summary>
        public IList<DeviceFound> Devices { get; }
    }

    public class NDIHardwareDiscoverCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// The exception is optional, so a search that ends normally or is cancelled is built from
        /// just its result and the cancelled flag; an exception is passed only when the search
        /// failed.
        /// </summary>
        public NDIHardwareDiscoverCompletedEventArgs(DiscoverDeviceResult discoverResult, bool cancelled, Exception exception = null)
        {
            DiscoverResult = discoverResult;
            Cancelled = cancelled;
            Exception = exception;
        }

        public DiscoverDeviceResult DiscoverResult { get; }
        public bool Cancelled { get; }
        public Exception Exception { get; }
    }

    /// <summary>
    /// Carries the progress of an installed-version query together with the DeviceVersion read so
    /// far for that device.
    /// </summary>
    public class NDIHardwareVersionProgressEventArgs : EventArgs
    {
        public NDIHardwareVersionProgressEventArgs(int progress, DeviceVersion version)
        {
            Progress = progress;
            Version = version;
        }

        public int Progress { get; }
        public DeviceVersion Version { get; }
    }

    /// <summary>
    /// Ends an installed-version query. Exception defaults to null, so only a failing query has to
    /// supply one.
    /// </summary>
    public class NDIHardwareVersionCompletedEventArgs : EventArgs
    {
        public NDIHardwareVersionCompletedEventArgs(DeviceVersion version, bool cancelled, Exception exception = null)
        {
            Version = version;
            Cancelled = cancelled;
            Exception = exception;
        }

        public DeviceVersion Version { get; }
        public bool Cancelled { get; }
        public Exception Exception { get; }
    }

    public class NDIHardwarePotentialVersionProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Chains to the two-argument constructor with a progress of 100. For example, new
        /// NDIHardwarePotentialVersionProgressEventArgs(pv) reports pv as a finished result with
        /// Progress = 100.
        /// </summary>
        public NDIHardwarePotentialVersionProgressEventArgs(DevicePotentialVersion potentialVersion) : this(100, potentialVersion)
        {
        }

        public NDIHardwarePotentialVersionProgressEventArgs(int progress, DevicePotentialVersion potentialVersion)
        {
            Progress = progress;
            PotentialVersion = potentialVersion;
        }

        public int Progress { get; }
        public DevicePotentialVersion PotentialVersion { get; }
    }

    public class NDIHardwarePotentialVersionCompletedEventArgs : EventArgs
    {
        /// <summary>The only one-argument constructor: a plug-in that reports its result through progress passes null.</summary>
        public NDIHardwarePotentialVersionCompletedEventArgs(IList<DevicePotentialVersion> versions) : this(versions, false, null)
        {
        }

        /// <summary>
        /// Wraps one offered version in a one-item list. A null version gives Versions = null, not
        /// an empty list, so readers of Versions must check for null as well as for zero items.
        /// </summary>
        public NDIHardwarePotentialVersionCompletedEventArgs(DevicePotentialVersion version, bool cancelled, Exception exception)
            : this(version == null ? null : new List<DevicePotentialVersion> { version }, cancelled, exception)
        {
        }

        /// <summary>
        /// Both other constructors end here, so Versions, Cancelled and Exception are always set in
        /// this one place.
        /// </summary>
        public NDIHardwarePotentialVersionCompletedEventArgs(IList<DevicePotentialVersion> versions, bool cancelled, Exception exception)
        {
            Versions = versions;
            Cancelled = cancelled;
            Exception = exception;
        }

        public IList<DevicePotentialVersion> Versions { get; }
        public bool Cancelled { get; }
        public Exception Exception { get; }
    }

    public class NDIHardwareUpdateProgressEventArgs : EventArgs
    {
        /// <summary>Progress value of a message that carries no percentage.</summary>
        public const int InvalidProgressValue = -1;

        /// <summary>
        /// Chains with a null Message, for a report that has a percentage but no text.
        /// </summary>
        public NDIHardwareUpdateProgressEventArgs(int progress, DeviceFound device) : this(progress, null, device)
        {
        }

        /// <summary>
        /// Progress may be InvalidProgressValue (-1) when the report is only a message. Anyone who
        /// draws a bar from it must skip that value rather than show -1 percent.
        /// </summary>
        public NDIHardwareUpdateProgressEventArgs(int progress, string message, DeviceFound device)
        {
            Progress = progress;
            Message = message;
            Device = device;
        }

        public int Progress { get; }
        public string Message { get; }
        public DeviceFound Device { get; }
    }

    public class NDIHardwareUpdateCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Cancelled and exception both default, so new NDIHardwareUpdateCompletedEventArgs(device)
        /// reports a successful update of that device.
        /// </summary>
        public NDIHardwareUpdateCompletedEventArgs(DeviceFound device, bool cancelled = false, Exception exception = null)
        {
            Device = device;
            Cancelled = cancelled;
            Exception = exception;
        }

        public DeviceFound Device { get; }
        public bool Cancelled { get; }
        public Exception Exception { get; }
    }

    /// <summary>What the engine reports when a search ends.</summary>
    public class EngineDiscoverDeviceResult
    {
        /// <summary>
        /// The plug-in's own search result, with the selector and the devices it found.
        /// </summary>
        public DiscoverDeviceResult pluginResult { get; set; }
        public RequestResult result { get; set; }
    }

    public class EngineDiscoverVersionResult
    {
        /// <summary>
        /// The same pairing as EngineDiscoverDeviceResult, for the installed versions of one
        /// device.
        /// </summary>
        public DeviceVersion version { get; set; }
        public RequestResult result { get; set; }
    }

    public class EngineDiscoverPotentialVersionResult
    {
        /// <summary>
        /// A list, because one query can offer several versions from several environments.
        /// </summary>
        public IList<DevicePotentialVersion> potentialVersions { get; set; }
        public RequestResult result { get; set; }
    }
}
