/*
 * Declares what each hardware plugin supplies: identity details, its mode, application context and
 * display columns, plus async discovery, version, potential-version and update calls with matching
 * cancels. Only discovery takes a search argument; the version and update calls take no device,
 * and the contract holds Device and SetDevice alongside them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyletec.Mugen;

namespace Cyletec.Mugen
{
    public interface IMugenPlugin
    {
        string PluginName { get; }
        Version PluginVersion { get; }
        string PluginType { get; }
        Guid Platform { get; }
        int HashCode { get; }

        PluginMode Mode { get; }
        DeviceFound Device { get; }

        IApplicationContext AppState { get; }

        void SetDevice(DeviceFound device);
        void ConfigureForShellInterface(IApplicationContext appState);

        /// <summary>
        /// Each long-running call takes both a progress and a completion handler besides its
        /// returned task, so results can be observed either way.
        /// </summary>
        Task<DiscoverDeviceResult> DiscoverAsync(DeviceSelector search, NDIHardwareDiscoverProgressEventHandler progress, NDIHardwareDiscoverCompletedEventHandler completion);
        Task<DeviceVersion> VersionsAsync(NDIHardwareVersionProgressEventHandler progress, NDIHardwareVersionCompletedEventHandler completion);
        Task<DevicePotentialVersion> PotentialVersionsAsync(EnvironmentSearchCriteria environment, NDIHardwarePotentialVersionProgressEventHandler progress, NDIHardwarePotentialVersionCompletedEventHandler completion);
        Task UpdateAsync(DevicePotentialVersion version, bool optimizeForSerializedUpdates, NDIHardwareUpdateProgressEventHandler progress, NDIHardwareUpdateCompletedEventHandler completion);

        void CancelDiscover(DeviceSelector search);
        void CancelVersions(DeviceFound device);
        void CancelPotentialVersions(DeviceFound device);
        void CancelUpdate(DeviceFound device);

        IEnumerable<DeviceColumn> Columns { get; }
    }
}
