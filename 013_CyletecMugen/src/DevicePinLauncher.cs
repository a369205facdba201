using Newtonsoft.Json;
using Cyletec.Mugen;
using Cyletec.NDI.Core.AddIns.Dashboard;
using Cyletec.NDI.UI.Pinning;
using Cyletec.NDI.Utilities;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    // Pin launcher.
    // This must live in the same dll as the sdk flow because we're going to reference the HardwareState class.
    // Alternatively, I could create a subset of the HardwareState logic in mugenui.
    public class DevicePinLauncher : IPinLauncher
    {
        /// <summary>
        /// Type tag for pins this launcher handles; changing it breaks pins already saved with the
        /// old value.
        /// </summary>
        public const string LaunchType = "Device";

        private readonly IMugenStateMachine _stateMachine;
        private readonly HardwareState _hardwareState;
        private readonly IRecorderService _recorderService;
        private readonly IUIApplicationState _applicationState;
        /// <summary>
        /// Upper bound for the serial search: with polling every 250 ms, about 36 checks before
        /// giving up.
        /// </summary>
        public const int DEVICE_DISCOVER_WAIT = 9;      // Seconds

        public DevicePinLauncher(IMugenStateMachine stateMachine, HardwareState hardwareState, IRecorderService recorderService, IUIApplicationState applicationState)
        {
            // All four dependencies are required; failing here surfaces a wiring problem at
            // construction rather than at first launch.
            Argument.ValidateNotNull(() => stateMachine);
            Argument.ValidateNotNull(() => hardwareState);
            Argument.ValidateNotNull(() => recorderService);
            Argument.ValidateNotNull(() => applicationState);
            _stateMachine = stateMachine;
            _hardwareState = hardwareState;
            _recorderService = recorderService;
            _applicationState = applicationState;
        }

        // Serial number is in Pin.Data.Serial number
        public async Task LaunchAsync(Pin pin)
        {
            // Pin.Data is JSON; its SerialNumber is the only field used to find the device.
            var pinData = JsonConvert.DeserializeObject<DashboardHardwareItemPinData>(pin.Data);
            IEnvironmentInfo env = null;
            // "NX" is tried first and "Switch" second; any exception from the lookup is treated as
            // no environment so the fallback still runs.
            try { env = _recorderService.GetDefaultEnvironment("NX"); } catch { }
            if (env == null) { try { env = _recorderService.GetDefaultEnvironment("Switch"); } catch { } }
            // Only reached when neither name yields an environment; the message names "Switch"
            // either way.
            if (env == null) { throw new PinException(string.Format(Localization.Errors_NoDefaultEnvironmentForPlatform, "Switch")); }

            // Start discover task
            Task discoverTask = _hardwareState.DiscoverNXDevicesAsync();

            // Find the specific device we want to shove into the configuration queue.
            var device = await this.FindSingleDeviceBySerialAsync(pinData.SerialNumber, discoverTask, DEVICE_DISCOVER_WAIT);
            // Not found within the wait, or discovery finished without the device showing up.
            if (device == null) { throw new PinException(string.Format(Localization.Errors_DeviceNotFound, pinData.SerialNumber)); }

            // The environment path is Root joined with Name, and the version check below compares
            // against this exact string.
            var root = Path.Combine(env.Root, env.Name);
            var criteria = new EnvironmentSearchCriteria { Root = root };
            var version = await device.plugin.PotentialVersionsAsync(criteria, null, null);

            // If found, is it the right one?  It's possible that this is a different device as has the same SN due to HW
            // not supporting multiple environments and the dashboard pin remembering that there was device when debug HW
            // was connected, but the release HW is in.
            if (version.environment.Root == root && version.device.Equals(device))
            {
                // Set up for one device
                _hardwareState.HardwareToConfigure.Clear();
                // A fresh bag replaces any versions left from an earlier run, since a
                // ConcurrentBag cannot be cleared here; together with the Clear above, the wizard
                // sees exactly one device and one version.
                _hardwareState.VersionsToConfigure = new ConcurrentBag<DevicePotentialVersion>();
                _hardwareState.VersionsToConfigure.Add(version);
                _hardwareState.HardwareToConfigure.Add(device);

                // A device whose plugin has no graphical configuration is reported the same way as
                // a missing device.
                var plugin = device.plugin as IMugenUIPlugin;       // Should be a devicetree plugin here
                if (plugin == null) { throw new PinException(string.Format(Localization.Errors_DeviceNotFound, pinData.SerialNumber)); }
                // The cast assumes the returned view model derives from StateMachineViewModelBase;
                // otherwise this throws InvalidCastException.
                var viewModel = (StateMachineViewModelBase)plugin.ConfigureForGraphicalInterface(_hardwareState, _applicationState);
                IMugenStateMachineNode nextStep = viewModel.GetNextStep();
                await _stateMachine.TryGoNextAsync(nextStep);
            }
        }

        /// <summary>
        /// Runs the same environment lookup and device search as LaunchAsync but never throws for a
        /// missing environment or device; it just returns false. It can take up to
        /// DEVICE_DISCOVER_WAIT seconds.
        /// </summary>
        public async Task<bool> IsPinValid(Pin pin)
        {
            bool isValid = false;
            
            var pinData = JsonConvert.DeserializeObject<DashboardHardwareItemPinData>(pin.Data);
            IEnvironmentInfo env = null;
            try { env = _recorderService.GetDefaultEnvironment("NX"); } catch { }
            if (env == null) { try { env = _recorderService.GetDefaultEnvironment("Switch"); } catch { } }
            if (env != null)
            {
                // Start discover task
                var discoverTask = _hardwareState.DiscoverNXDevicesAsync();

                // Find the specific device we want to shove into the configuration queue.
                var device = await this.FindSingleDeviceBySerialAsync(pinData.SerialNumber, discoverTask, DEVICE_DISCOVER_WAIT);
                if (device != null)
                {
                    isValid = true;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Polls the shared hardware list on a pool thread until the serial appears, otherTask
        /// completes, or the deadline passes. Returns null when not found.
        /// </summary>
        private Task<DeviceFound> FindSingleDeviceBySerialAsync(string serialNumber, Task otherTask, int waitDurationInSeconds)
        {
            return Task.Run(() =>
            {
                var waitTime = System.DateTime.UtcNow.AddSeconds(waitDurationInSeconds);
                do
                {
                    // Sleeps before the first check, so even a device already listed takes at
                    // least 250 ms to be returned.
                    Thread.Sleep(250);

                    DeviceFound device = null;
                    // ToList snapshots the list while discovery may still be adding to it; any
                    // failure, including a device type with no Serial property, is swallowed and
                    // retried on the next pass.
                    try { device = _hardwareState.SelectableHardwareList.ToList().FirstOrDefault(d => (string)d.Device.GetType().GetProperty("Serial").GetValue(d.Device) == serialNumber); }
                    catch { }
                    if (device != null) { return device; }
                } while (!otherTask.IsCompleted && System.DateTime.UtcNow <= waitTime);
                return null;
            });
        }
    }
}
