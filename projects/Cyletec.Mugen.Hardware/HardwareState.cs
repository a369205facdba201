/*
 * Keeps observable lists of found devices and potential versions in step with a hardware engine's
 * discovery events. The constructor creates the lists, on the WPF dispatcher thread when a WPF
 * application runs, and subscribes to three engine events; Dispose removes those subscriptions. A
 * found device goes into SelectableHardwareList and version discovery for it starts. When its
 * versions arrive, its entry is replaced. Potential-version results are added to
 * PotentialVersionsList unless an equal one is already there. The extension methods start or
 * cancel device discovery through each UI-enabled plugin of one fixed platform.
 */
using Newtonsoft.Json.Linq;
using Cyletec.NDI.Infrastructure;
using Cyletec.NDI.UI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Cyletec.NDI.PluginInterfaces;

namespace Cyletec.Mugen
{
    public class HardwareState : IDisposable
    {
        private NDIObservableCollection<DeviceFound> m_HardwareToConfigure;
        private NDIObservableCollection<DeviceFound> m_SelectableHardwareList;
        private NDIObservableCollection<DevicePotentialVersion> m_PotentialVersionsList;
        /// <summary>
        /// ClearHardwareList swaps in a new bag instead of emptying this one, so code still holding
        /// the old bag keeps its contents.
        /// </summary>
        public ConcurrentBag<DevicePotentialVersion> VersionsToConfigure { get; set; } = new ConcurrentBag<DevicePotentialVersion>();
        private object HwListLock = new object();


        public HardwareState(IHardwareEngine hardwareEngine)
        {
            // With WPF running, the collections are made on its dispatcher thread and the
            // constructor blocks until that is done, so the fields are set before listeners are
            // attached.
            if (HasWpfApplication())
            {
                InvokeOnWpfDispatcher(() =>
                {
                    m_HardwareToConfigure = new NDIObservableCollection<DeviceFound>();
                    m_SelectableHardwareList = new NDIObservableCollection<DeviceFound>();
                    m_PotentialVersionsList = new NDIObservableCollection<DevicePotentialVersion>();
                });
            }
            else
            {
                m_HardwareToConfigure = new NDIObservableCollection<DeviceFound>();
                m_SelectableHardwareList = new NDIObservableCollection<DeviceFound>();
                m_PotentialVersionsList = new NDIObservableCollection<DevicePotentialVersion>();
            }

            HardwareEngine = hardwareEngine;
            setupListeners();
        }

        // WPF is named only in the two methods below, so a HardwareState can be made where WPF does not load
        // (the command-line program under Mono): there HasWpfApplication is false.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasWpfApplication()
        {
            // Any exception while probing, such as WPF assemblies failing to load, is read as no
            // WPF application.
            try { return WpfApplicationExists(); }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// NoInlining keeps the Application reference in this method, so WPF is resolved when this
        /// method is compiled, inside the caller's try, and not while HasWpfApplication itself is
        /// compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool WpfApplicationExists() => Application.Current != null;

        /// <summary>
        /// Wait() blocks the caller until the dispatcher has run the action.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InvokeOnWpfDispatcher(Action action) => Application.Current.Dispatcher.InvokeAsync(action).Wait();

        public IHardwareEngine HardwareEngine { get; private set; }
        public NDIObservableCollection<DeviceFound> HardwareToConfigure { get { return m_HardwareToConfigure; } }
        public NDIObservableCollection<DeviceFound> SelectableHardwareList { get { return m_SelectableHardwareList; } }
        public NDIObservableCollection<DevicePotentialVersion> PotentialVersionsList { get { return m_PotentialVersionsList; } }

        /// <summary>
        /// Only the selectable list is emptied; HardwareToConfigure is untouched, and
        /// PotentialVersionsList is cleared separately by CleanPotentialVersionsList.
        /// </summary>
        public void ClearHardwareList()
        {
            SelectableHardwareList.Clear();
            VersionsToConfigure = new ConcurrentBag<DevicePotentialVersion>();
        }

        public void CleanPotentialVersionsList()
        {
            PotentialVersionsList.Clear();
        }

        /// <summary>
        /// Called once from the constructor; Dispose detaches the same three handlers through
        /// cleanupListeners.
        /// </summary>
        private void setupListeners()
        {
            HardwareEngine.DiscoverDevicesUpdate += HardwareEngine_DiscoverDevicesUpdate;
            HardwareEngine.DiscoverPotentialVersionsUpdate += HardwareEngine_DiscoverPotentialVersionsUpdate;
            HardwareEngine.DiscoverVersionsUpdate += HardwareEngine_DiscoverVersionsUpdate;
        }

        private void cleanupListeners()
        {
            HardwareEngine.DiscoverDevicesUpdate -= HardwareEngine_DiscoverDevicesUpdate;
            HardwareEngine.DiscoverPotentialVersionsUpdate -= HardwareEngine_DiscoverPotentialVersionsUpdate;
            HardwareEngine.DiscoverVersionsUpdate -= HardwareEngine_DiscoverVersionsUpdate;
        }

        /// <summary>
        /// Going through TryAddDiscoveredDevkit rather than addDeviceDescriptorToList replaces the
        /// device's entry without starting another version discovery.
        /// </summary>
        private void HardwareEngine_DiscoverVersionsUpdate(SingleDevkitDescriptor obj)
        {
            //Add new Object to list, or append/replace
            TryAddDiscoveredDevkit(obj.DevkitObject, false);
        }

        private void HardwareEngine_DiscoverPotentialVersionsUpdate(DevicePotentialVersion obj)
        {
            if (obj == null)
                return;

            bool foundItem = false;

            // The search runs over a copy of the list and uses DevicePotentialVersion.Equals, so a
            // repeated result is ignored.
            foreach (DevicePotentialVersion item in PotentialVersionsList.ToList())
            {
                if (item.Equals(obj))
                {
                    foundItem = true;
                    break;
                }
            }

            if (!foundItem)
                PotentialVersionsList.Add(obj);
        }

        private void HardwareEngine_DiscoverDevicesUpdate(DeviceFound obj)
        {
            if (obj == null) { return; }

            // A selector with a non-empty scope marks a manual entry, which is placed at the top
            // of the list.
            bool isManualEntry = !string.IsNullOrEmpty(obj.selector.scope);
            addDeviceDescriptorToList(obj, isManualEntry);
        }

        private void addDeviceDescriptorToList(DeviceFound device, bool bManuallyAdded = false)
        {
            // TryAddDiscoveredDevkit returns true in every case, so version discovery starts for
            // each reported device.
            if (TryAddDiscoveredDevkit(device, bManuallyAdded))
            {
                // NOTE: Marked Device Engine mode as UI enabled because the modules should already exist within PlatformServices.
                HardwareEngine.DiscoverVersionsAsync(device, PluginMode.UIEnabled);
            }
        }

        private bool TryAddDiscoveredDevkit(DeviceFound device, bool manuallyAdded = false)
        {
            // Taking the lock means the remove-then-insert of one call finishes before another
            // call's begins.
            lock (HwListLock)
            {
                bool bSuccess = true;

                // An equal entry is removed first, so a device appears once and holds the latest
                // object: with [A,B], a manual B gives [B,A] and a non-manual B gives [A,B].
                DeviceFound itemToReplace = SelectableHardwareList.FirstOrDefault(d => d.Equals(device));

                if (itemToReplace != null)
                {
                    SelectableHardwareList.Remove(itemToReplace);
                }

                // On an empty list, Add places the device at index 0 anyway.
                if (manuallyAdded && SelectableHardwareList.Count > 0)
                {
                    SelectableHardwareList.Insert(0, device);
                }
                else
                {
                    SelectableHardwareList.Add(device);
                }

                return bSuccess;
            }
        }

        /// <summary>
        /// Only the engine handlers are detached; the engine and the collections are neither
        /// disposed nor cleared.
        /// </summary>
        public void Dispose()
        {
            cleanupListeners();
        }
    }

    public static class HardwareStateExtensions
    {
        public static System.Threading.Tasks.Task DiscoverNXDevicesAsync(this HardwareState hardwareState)
        {
            List<System.Threading.Tasks.Task> tasks = new List<System.Threading.Tasks.Task>();
            // Each UI-enabled plugin whose Platform equals this GUID gets its own discovery task.
            // The returned task completes when all of them do, or at once if no plugin matches.
            foreach (IMugenPlugin plugin in PlatformServices.UiEnabledPlugins.Where(p => p.Platform == new Guid("BB16DFB7-4F95-4C40-8473-32294679C994")))
            {
                DeviceSelector descriptor = new DeviceSelector(plugin.Platform, plugin, null, string.Empty);
                tasks.Add(hardwareState.HardwareEngine.DiscoverDevicesAsync(descriptor, PluginMode.UIEnabled));
            }
            return System.Threading.Tasks.Task.WhenAll(tasks);
        }

        public static void CancelNXDiscovery(this HardwareState hardwareState)
        {
            // Uses the same plugin filter and selector construction as DiscoverNXDevicesAsync,
            // calling CancelDiscoverDevice for each plugin in turn without waiting on anything.
            foreach (IMugenPlugin plugin in PlatformServices.UiEnabledPlugins.Where(p => p.Platform == new Guid("BB16DFB7-4F95-4C40-8473-32294679C994")))
            {
                DeviceSelector descriptor = new DeviceSelector(plugin.Platform, plugin, null, string.Empty);
                hardwareState.HardwareEngine.CancelDiscoverDevice(descriptor);
            }
        }
    }

}
