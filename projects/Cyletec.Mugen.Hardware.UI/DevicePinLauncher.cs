/*
 * Resolves a dashboard pin into a hardware configuration flow. Both public methods deserialize the
 * pin's JSON, pick a default environment by trying "NX" and then "Switch", start NX discovery on
 * the shared HardwareState, and poll its selectable hardware list for the pin's serial number.
 * LaunchAsync then asks the device's plugin for a potential version in that environment and
 * replaces the hardware state's configure lists with that single device and version. It then moves
 * the state machine to the plugin's next configuration step. IsPinValid stops after the lookup and
 * only reports whether a device turned up.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Cyletec.NDI.Core.AddIns.Dashboard;
using Cyletec.NDI.UI.Pinning;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen
{
    public class DevicePinLauncher : IPinLauncher
    {
        public const string LaunchType = "Device";

        private readonly IMugenStateMachine _stateMachine;
        private readonly IRecorderService _recorderService;
        private readonly HardwareState _hardwareState;
        private readonly IApplicationContext _applicationState;

        /// <summary>
        /// Number of seconds FindSingleDeviceBySerialAsync keeps polling; polling ends sooner if
        /// discovery finishes first.
        /// </summary>
        public const int DEVICE_DISCOVER_WAIT = 9;

        public DevicePinLauncher(
            IMugenStateMachine stateMachine,
            HardwareState hardwareState,
            IRecorderService recorderService,
            IApplicationContext applicationState
            )
        {
            Argument.ValidateNotNull(() => stateMachine);
            Argument.ValidateNotNull(() => hardwareState);
            Argument.ValidateNotNull(() => recorderService);
            Argument.ValidateNotNull(() => applicationState);

            _stateMachine = stateMachine;
            _hardwareState = hardwareState;
            _recorderService = recorderService;
            _applicationState = applicationState;
        }


        public async Task LaunchAsync(Pin pin)
        {
            var pinData = JsonConvert.DeserializeObject<DashboardHardwareItemPinData>(pin.Data);

            // get a valid environment
            IEnvironmentInfo defaultEnvironment = null;
            try
            {
                // Any exception here leaves the environment null, so the "Switch" lookup below is
                // tried next.
                defaultEnvironment = _recorderService.GetDefaultEnvironment("NX");
            }
            catch
            {
            }
            if (defaultEnvironment == null)
            {
                try
                {
                    defaultEnvironment = _recorderService.GetDefaultEnvironment("Switch");
                }
                catch
                {
                }
            }
            if (defaultEnvironment == null)
            {
                // Reached when both lookups threw or returned null; the message always names
                // "Switch".
                throw new PinException(string.Format(Localization.Errors_NoDefaultEnvironmentForPlatform,
                    "Switch"));
            }

            // search and find the single device for the given serial number
            var hardwareDiscovery = _hardwareState.DiscoverNXDevicesAsync();
            // The discovery task is passed in so polling can stop once discovery has completed,
            // instead of waiting out the full timeout.
            var device = await FindSingleDeviceBySerialAsync(pinData.SerialNumber, hardwareDiscovery, DEVICE_DISCOVER_WAIT);
            if (device == null)
            {
                throw new PinException(string.Format(Localization.Errors_DeviceNotFound, pinData.SerialNumber));
            }

            // get potential versions
            var root = Path.Combine(defaultEnvironment.Root, defaultEnvironment.Name);
            // The root joins the environment's Root and Name, e.g. Root "C:\Envs" and Name "Dev"
            // give "C:\Envs\Dev".
            var version = await device.plugin.PotentialVersionsAsync(new EnvironmentSearchCriteria { Root = root }, null, null);

            // State changes only when the returned version matches both this root and this device;
            // otherwise the method returns without navigating or throwing.
            if (version.environment.Root == root && version.device.Equals(device))
            {
                // Clearing and replacing both collections leaves exactly one device and one
                // version for the configuration flow to act on.
                _hardwareState.HardwareToConfigure.Clear();
                _hardwareState.VersionsToConfigure = new ConcurrentBag<DevicePotentialVersion>();
                _hardwareState.VersionsToConfigure.Add(version);
                _hardwareState.HardwareToConfigure.Add(device);

                // The plugin must also implement IMugenUIPlugin; if it doesn't, the launch fails
                // with the same not-found error.
                var uiPlugin = device.plugin as IMugenUIPlugin;
                if (uiPlugin == null)
                {
                    throw new PinException(string.Format(Localization.Errors_DeviceNotFound, pinData.SerialNumber));
                }

                // The direct cast throws InvalidCastException if the returned view model does not
                // derive from StateMachineViewModelBase.
                var configureViewModel = (StateMachineViewModelBase)uiPlugin.ConfigureForGraphicalInterface(_hardwareState, _applicationState);
                var next = configureViewModel.GetNextStep();

                await _stateMachine.TryGoNextAsync(next);
            }
        }

        /// <summary>
        /// Returns false instead of throwing when there is no environment or no device. Either way,
        /// it starts a hardware discovery as a side effect.
        /// </summary>
        public async Task<bool> IsPinValid(Pin pin)
        {
            var valid = false;
            var pinData = JsonConvert.DeserializeObject<DashboardHardwareItemPinData>(pin.Data);

            // get a valid environment
            IEnvironmentInfo defaultEnvironment = null;
            try
            {
                defaultEnvironment = _recorderService.GetDefaultEnvironment("NX");
            }
            catch
            {
            }
            if (defaultEnvironment == null)
            {
                try
                {
                    defaultEnvironment = _recorderService.GetDefaultEnvironment("Switch");
                }
                catch
                {
                }
            }
            if (defaultEnvironment != null)
            {
                // search and find the single device for the given serial number
                var hardwareDiscovery = _hardwareState.DiscoverNXDevicesAsync();
                var device = await FindSingleDeviceBySerialAsync(pinData.SerialNumber, hardwareDiscovery, DEVICE_DISCOVER_WAIT);
                if (device != null)
                {
                    valid = true;
                }
            }
            return valid;
        }

        /// <summary>
        /// Runs on the thread pool via Task.Run, so the blocking sleeps below do not stall the
        /// caller.
        /// </summary>
        private Task<DeviceFound> FindSingleDeviceBySerialAsync(string serialNumber, Task otherTask, int waitDurationInSeconds)
        {
            return Task.Run(() =>
            {
                var end = DateTime.UtcNow.AddSeconds(waitDurationInSeconds);
                do
                {
                    // The sleep comes before each check, so even a device already listed is
                    // returned only after about 250 ms.
                    Thread.Sleep(250);
                    DeviceFound found = null;
                    try
                    {
                        // ToList takes a snapshot because discovery may change the list meanwhile.
                        // The serial is read by reflection, so any device type with a Serial
                        // property can match. Any exception, such as a device without that
                        // property, ends this pass with no match.
                        found = _hardwareState.SelectableHardwareList
                            .ToList()
                            .FirstOrDefault(d => (string)d.Device.GetType().GetProperty("Serial").GetValue(d.Device) == serialNumber);
                    }
                    catch
                    {
                    }

                    if (found != null)
                    {
                        return found;
                    }
                } while (!otherTask.IsCompleted && DateTime.UtcNow <= end);
                return null;
            });
        }
    }
}
