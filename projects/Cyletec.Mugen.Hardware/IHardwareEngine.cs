/*
 * Declares the engine contract for finding hardware devices, reading their current versions,
 * listing versions they could move to, and updating them. Each stage pairs an async call with
 * per-item and bulk cancel calls, a progress event and a completion event. DeviceFound values
 * raised by discovery are what the version, potential-version and update calls take in.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyletec.Mugen;

namespace Cyletec.Mugen
{
    public interface IHardwareEngine
    {
        IList<IEnvironmentInfo> Environments { get; }
        IDictionary<string, Guid> SupportedPlatforms { get; }
        /// <summary>
        /// mode defaults to UIEnabled; every PluginMode alias except CmdLineEnabled shares that
        /// value, so leaving it out equals passing any of those aliases.
        /// </summary>
        Task<DiscoverDeviceResult> DiscoverDevicesAsync(DeviceSelector selector, PluginMode mode = PluginMode.UIEnabled);
        Task<DeviceVersion> DiscoverVersionsAsync(DeviceFound deviceData, PluginMode mode = PluginMode.UIEnabled);
        void RefreshAllVersions(IList<DeviceFound> devices);
        /// <summary>
        /// Unlike the other discovery calls this returns a list of tasks, so each result can be
        /// awaited or observed on its own.
        /// </summary>
        IList<Task<DevicePotentialVersion>> DiscoverPotentialVersionsAsync(DeviceFound deviceData, PluginMode mode = PluginMode.UIEnabled);
        /// <summary>
        /// Callback form of PrepareUpdateConfigurationUIAsync: it also takes the previous node and
        /// hands the resulting node to the optional callback instead of returning it.
        /// </summary>
        void PrepareUpdateConfigurationUI(DeviceFound deviceData, HardwareState hwState, IApplicationContext appState, IMugenStateMachineNode previousNode, Action<IMugenStateMachineNode> callback = null);
        Task<IMugenStateMachineNode> PrepareUpdateConfigurationUIAsync(DeviceFound deviceData, HardwareState hwState, IApplicationContext appState);
        Task UpdateDeviceAsync(DeviceFound deviceData, DevicePotentialVersion versionData, bool optimizeForSerializedUpdates, PluginMode mode = PluginMode.UIEnabled);
        void CancelDiscoverDevicesAll(IList<DeviceSelector> selectors);
        void CancelDiscoverVersionsAll(IList<DeviceFound> devices);
        void CancelDiscoverPotentialVersionsAll(IList<DeviceFound> devices);
        void CancelUpdateDevice(DeviceFound deviceData);
        void CancelDiscoverDevice(DeviceSelector search);
        void CancelDiscoverVersions(DeviceFound device);
        void CancelDiscoverPotentialVersions(DeviceFound device);
        void Shutdown(HardwareState state);

        event Action<DeviceFound> DiscoverDevicesUpdate;
        event Action<SingleDevkitDescriptor> DiscoverVersionsUpdate;
        event Action<DevicePotentialVersion> DiscoverPotentialVersionsUpdate;

        event Action<EngineDiscoverDeviceResult> DiscoverDevicesCompleted;
        event Action<EngineDiscoverVersionResult> DiscoverVersionsCompleted;
        event Action<EngineDiscoverPotentialVersionResult> DiscoverPotentialVersionCompleted;
        event Action<RequestResult> UpdateDeviceCompleted;
        event Action<NDIHardwareUpdateProgressEventArgs> UpdateDeviceStatus;
    }
}
