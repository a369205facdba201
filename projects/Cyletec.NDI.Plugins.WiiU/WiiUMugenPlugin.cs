/*
 * Discovers devices, reads their current versions, lists versions available from a local
 * environment and runs updates, each as a cancellable background Task. Each async entry point
 * builds a WiiURunningTask record holding a CancellationTokenSource and stores it in a per-type
 * dictionary guarded by a static lock. It then starts the task, and a continuation removes the
 * record when the task ends; the Cancel methods find records by type plus device hash or selector
 * and cancel their tokens. The configure methods replace a static GlobalConfigurationSettings
 * shared by every plugin instance, which UpdateAsync passes to the update code and uses to show a
 * menu-change warning once. Results are returned from the tasks and also passed to progress and
 * completion callbacks on the worker thread, while dialogs and wizard events are posted to the WPF
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Cyletec.Configuration;
using Cyletec.NDI.Infrastructure.Settings;
using System.IO;
using System.IO.Ports;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.Windows;
using Cyletec.NDI.Infrastructure;
using Unity;
using Unity.Resolution;


namespace Cyletec.Mugen
{
    /// <summary>
    /// Works on one device at a time: SetDevice binds a DeviceFound to this instance, and the
    /// Versions, PotentialVersions and Update paths read the Device property rather than taking a
    /// device argument.
    /// </summary>
    public class WiiUMugenPlugin : IMugenUIPlugin
    {
        // DISCOVER
        // Timeout value must be sufficiently large to get responses even over a VPN connection.
        private const int MINIMUM_FINDBRIDGE_TIMEOUT = 5000;

        /// <summary>
        /// Returns whichever settings object the last ConfigureForShellInterface or
        /// ConfigureForGraphicalInterface call created; it is static, so all plugin instances see
        /// the same one.
        /// </summary>
        public static GlobalConfigurationSettings GlobalSettings => _globalSettings;

        /// <summary>
        /// Each column pairs a bound property path with an English header for the device grid; Mode
        /// is fixed here and later decides whether UpdateAsync may show the warning dialog.
        /// </summary>
        public WiiUMugenPlugin(PluginMode mode )
        {
            // Set up the columns / IEnumerable for DataUI automation.
            Columns = new List<DeviceColumn>()
            {
                new DeviceColumn() { BindingPath = "Name", DisplayTextEn = "Name"},
                new DeviceColumn() { BindingPath = "Type", DisplayTextEn = "Type"},
                new DeviceColumn() { BindingPath = "Location", DisplayTextEn = "Location"},
                new DeviceColumn() { BindingPath = "sdkver_s", DisplayTextEn = "SDK Version"},
                new DeviceColumn() { BindingPath = "fwver_s", DisplayTextEn = "HostBridge Version"}
            };

            // Cached once so HashCode stays stable; SetDevice compares it with the plugin already
            // attached to a device.
            _myHashCode = this.GetHashCode();
            Mode = mode;
        }

        /// <summary>
        /// Links device and plugin both ways. A device whose plugin has the same HashCode, such as
        /// this instance, may be set again; a plugin with any other HashCode causes
        /// ArgumentException, and null causes ArgumentNullException.
        /// </summary>
        public void SetDevice(DeviceFound device)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            else if (device.plugin != null && device.plugin.HashCode != this.HashCode)
                throw new ArgumentException("Device already has a plugin assigned.");

            this.Device = device;

            // This back-reference is what the ownership check above reads on a later call.
            device.plugin = this;
        }

        public DeviceFound Device { get; protected set; }
        public IMugenStateMachineNode LastNonPluginNode { get; private set; }

        public PluginMode Mode { get; private set; }

        #region IMugenPlugin Interface
        // Attributes about the plugin

        public string PluginType => Cyletec.Mugen.Localization.WiiUPlugin_DeviceType;

        public string PluginName => Cyletec.Mugen.Localization.WiiUPlugin_Name;

        public Version PluginVersion => new Version(0, 0, 0, 1);

        /// <summary>
        /// Unique Platform identifier for the HardwareType that this plugin manages.
        /// </summary>
        /// <remarks>Can be used to look up an icon for this type of hardware.</remarks>
        /// <seealso cref="TypeToDeviceIconConverter"/>
        public Guid Platform => PlatformId;

        public int HashCode => _myHashCode;

        public HardwareState HWState { get; private set; }
        public IApplicationContext UIAppState { get; private set; }
        public IApplicationContext AppState { get; private set; }

        /// <summary>
        /// Rejects null, records the context as both UI and application state, then replaces the
        /// static settings with a fresh object filled from the context; HWState is left unchanged.
        /// </summary>
        public void ConfigureForShellInterface(IApplicationContext appState)
        {
            if (appState == null)
            {
                throw new ArgumentNullException("appState");
            }
            UIAppState = null;
            if (appState != null)
            {
                UIAppState = appState;
            }
            AppState = appState;

            // Replacing the object also discards the previous object's menu-changer values,
            // warning flag and cancelled flag. The static _UILock makes concurrent configure calls
            // swap it one at a time.
            lock (_UILock)
            {
                // Initialize settings
                _globalSettings = new GlobalConfigurationSettings();
                _globalSettings.ReadFromApplicationState(appState);
            }
 
        }

        /// <summary>
        /// Does the same setup as the shell path and also stores HWState. It then asks the
        /// application's Unity container for the configuration view model, overriding its HWState
        /// and plugin constructor parameters with these values.
        /// </summary>
        public WizardControlViewModelBase ConfigureForGraphicalInterface(HardwareState hwState, IApplicationContext appState)
        {
            if (appState == null)
            {
                throw new ArgumentNullException("appState");
            }

            HWState = hwState;
            UIAppState = appState;
            AppState = appState;

            lock (_UILock)
            {
                // Initialize settings
                _globalSettings = new GlobalConfigurationSettings();
                _globalSettings.ReadFromApplicationState(appState);
            }
            var configurationView = appState.Services.Resolve<HardwareConfigurationControlViewModel>(
                                                                    new ParameterOverride("HWState", hwState),
                                                                    new ParameterOverride("plugin", this));
            // The as cast yields null if the resolved object is not a WizardControlViewModelBase,
            // so the caller then receives null rather than an exception.
            return configurationView as WizardControlViewModelBase;
        }


        public static readonly Guid PlatformId = new Guid("A293F018-2D6B-11E4-8456-0800275C298A");

        #endregion

        #region MenuChanger settings and dialog support

        /// <summary>
        /// Holds tool paths and versions read from application settings plus menu-changer bank
        /// choices; one static instance is passed to every update, so its flags coordinate
        /// concurrent updates.
        /// </summary>
        public class GlobalConfigurationSettings
        {
            /// <summary>
            /// Volatile so the checks made outside the lock, here and in UpdateAsync, see writes
            /// made by other threads.
            /// </summary>
            private volatile bool _menuChangerSettingsinitialized;
            private volatile bool _menuChangerWarningDisplayed;
            private volatile bool _cancelled;

            /// <summary>
            /// Until InitializeMenuChangerSettings runs, FirstHDDBank, LastHDDBank and
            /// MenuChangerUserSelectedBank stay 0 and the four path and version strings stay null.
            /// </summary>
            public GlobalConfigurationSettings()
            {
                Region = string.Empty;
                PreferredBank = PreferredBank.First;
                UseFreeBank = false;

            }

            /// <summary>
            /// A null context leaves all four values as they are. Each key that is absent sets its
            /// value to string.Empty, so a missing setting reads as an empty string rather than
            /// keeping an older value.
            /// </summary>
            public void ReadFromApplicationState(IApplicationContext appState)
            {
                if (appState == null)
                {
                    return;
                }

                if (appState.Settings.ContainsSetting(ConfigurationHelpers.DEFAULT_CAFEX_LOCATION_SETTING))
                {
                    DefaultCafeXLocation = appState.Settings.GetSettingValue(ConfigurationHelpers.DEFAULT_CAFEX_LOCATION_SETTING);
                }
                else
                {
                    DefaultCafeXLocation = string.Empty;
                }

                if (appState.Settings.ContainsSetting(ConfigurationHelpers.DEFAULT_CAFEX_VERSION_SETTING))
                {
                    DefaultCafeXVersion = appState.Settings.GetSettingValue(ConfigurationHelpers.DEFAULT_CAFEX_VERSION_SETTING);
                }
                else
                {
                    DefaultCafeXVersion = string.Empty;
                }

                if (appState.Settings.ContainsSetting(ConfigurationHelpers.DEFAULT_IMGUP_LOCATION_SETTING))
                {
                    DefaultImageUploaderLocation = appState.Settings.GetSettingValue(ConfigurationHelpers.DEFAULT_IMGUP_LOCATION_SETTING);
                }
                else
                {
                    DefaultImageUploaderLocation = string.Empty;
                }

                if (appState.Settings.ContainsSetting(ConfigurationHelpers.DEFAULT_IMGUP_VERSION_SETTING))
                {
                    DefaultImageUploaderVersion = appState.Settings.GetSettingValue(ConfigurationHelpers.DEFAULT_IMGUP_VERSION_SETTING);
                }
                else
                {
                    DefaultImageUploaderVersion = string.Empty;
                }
            }

            /// <summary>
            /// Static, so every settings object, including ones already replaced by a later
            /// configure call, shares this one lock; UpdateAsync holds it while the warning dialog
            /// is open.
            /// </summary>
            private static Object _syncLock = new Object();
            public Object SynchronizationObject => _syncLock;

            public String DefaultCafeXLocation { get; set; }
            public String DefaultCafeXVersion { get; set; }
            public String DefaultImageUploaderLocation { get; set; }
            public String DefaultImageUploaderVersion { get; set; }
            public bool IsCancelled { get { return _cancelled; } set { _cancelled = value; } }

            /// <summary>
            /// One-shot setter: the first call stores all values and returns true. Every later call
            /// on the same object returns false and changes nothing, even with different arguments.
            /// selectedBank defaults to -1.
            /// </summary>
            public bool InitializeMenuChangerSettings ( String region, int firstBank, int lastBank, PreferredBank bank, Boolean useFreeBank, int selectedBank = -1)
            {
                // Fast path once initialized; the check is repeated inside the lock because two
                // threads can both pass this one.
                if (_menuChangerSettingsinitialized)
                {
                    return false;
                }

                lock (_syncLock)
                {
                    if (_menuChangerSettingsinitialized)
                    {
                        return false;
                    }

                    this.Region = region;
                    this.PreferredBank = bank;
                    this.UseFreeBank = useFreeBank;
                    this.FirstHDDBank = firstBank;
                    this.LastHDDBank = lastBank;
                    this.MenuChangerUserSelectedBank = selectedBank;

                    // Written last, inside the lock, so a thread that reads true on the fast path
                    // also sees the stored values.
                    _menuChangerSettingsinitialized = true;
                }

                return true;
            }

            public int MenuChangerUserSelectedBank { get; private set; }
            public bool IsMenuChangerInitialized { get { return _menuChangerSettingsinitialized; } }
            /// <summary>
            /// Set by UpdateAsync after the user accepts the menu-change warning; from then on
            /// updates through this object do not ask again.
            /// </summary>
            public bool IsMenuChangerWarningDisplayed { get
                {
                    return _menuChangerWarningDisplayed;
                }
                set
                {
                    _menuChangerWarningDisplayed = value;
                }
            }
            public int FirstHDDBank { get; private set; }
            public int LastHDDBank { get; private set; }
            public String Region { get; private set; }
            public PreferredBank PreferredBank { get; private set; }
            public bool UseFreeBank { get; private set; }
        }

        #endregion

        #region Events / Dialog support

        /// <summary>
        /// Posts the raise to the WPF dispatcher with BeginInvoke and returns at once; the handler
        /// runs later on the UI thread, so the caller cannot observe its outcome.
        /// </summary>
        internal void generateWizardEvent(IMugenStateMachineNode vm)
        {
            Action handler = () =>
            {
                WizardUIEvent(vm);
            };

            Application.Current.Dispatcher.BeginInvoke(handler);
        }

        /// <summary>
        /// Posts like generateWizardEvent but skips the raise when no handler is attached.
        /// UpdateAsync then blocks until a dialog button fires, so it needs a subscriber that shows
        /// the dialog and lets one of its commands run.
        /// </summary>
        internal void generateDialogEvent(IWizardDialogNode vm)
        {
            Action handler = () =>
            {
                if (DialogUIEvent != null)
                {
                    DialogUIEvent(vm);
                }
            };

            Application.Current.Dispatcher.BeginInvoke(handler);
        }

        #endregion

        #region Cancellations

        /// <summary>
        /// A null selector builds an All criterion, which cancels every running task of every type
        /// in this plugin, not only discoveries. Otherwise only the first Discover task whose root
        /// and scope equal the selector's is cancelled.
        /// </summary>
        public void CancelDiscover(DeviceSelector search)
        {
            if (search == null)
            {
                cancelRunningTask(new WiiUTaskSeachCriteria(WiiUTaskType.All));
            }
            else
            {
                cancelRunningTask(new WiiUTaskSeachCriteria(WiiUTaskType.Discover, search.root, search.scope));
            }
        }

        /// <summary>
        /// The criterion keys on the WiiUDevice hash, so this throws ArgumentException if
        /// device.Device is not a WiiUDevice; only the first matching Versions task is cancelled.
        /// </summary>
        public void CancelVersions(DeviceFound device)
        {
            cancelRunningTask(new WiiUTaskSeachCriteria(WiiUTaskType.Versions, device));
        }

        /// <summary>
        /// Cancels the first PotentialVersions task whose record holds the same WiiUDevice hash.
        /// </summary>
        public void CancelPotentialVersions(DeviceFound device)
        {
            cancelRunningTask(new WiiUTaskSeachCriteria(WiiUTaskType.PotentialVersions, device));
        }

        /// <summary>
        /// Cancels the first Update task whose record holds the same WiiUDevice hash.
        /// </summary>
        public void CancelUpdate(DeviceFound device)
        {
            cancelRunningTask(new WiiUTaskSeachCriteria(WiiUTaskType.Update, device));
        }
        #endregion

        #region Legacy NDIHardware Members

        public event Action<IMugenStateMachineNode> WizardUIEvent;
        public event Action<IWizardDialogNode> DialogUIEvent;

        private static readonly object _UILock = new object();
        /// <summary>
        /// Initialised when the type loads, so UpdateAsync has a settings object even if neither
        /// configure method has run; each configure call replaces it.
        /// </summary>
        private static GlobalConfigurationSettings _globalSettings = new GlobalConfigurationSettings();

        #endregion 


        #region Fields

        /// <summary>
        /// DataUI support, contains the columns available for the plugin.
        /// </summary>
        public IEnumerable<DeviceColumn> Columns { get; }

        #region Cross-Thread Action Support Code


        /// <summary>
        /// Running-task records grouped by type. The dictionary belongs to this instance, but every
        /// access goes through the static _taskDictionaryLock.
        /// </summary>
        private Dictionary<WiiUTaskType, List<WiiURunningTask>> _wiiURunningTasksList = new Dictionary<WiiUTaskType, List<WiiURunningTask>>();
        private int _myHashCode = -1;
        /// <summary>
        /// Each async entry point has its own lock, so starting a discovery does not wait on a
        /// version query, while two calls of the same kind on one instance are set up one after
        /// another.
        /// </summary>
        private object _discoverLock = new object();
        private object _versionLock = new object();
        private object _potentialVersionLock = new object();
        private object _updateLock = new object();

        /// <summary>
        /// Builds the record that the Cancel methods later match: a fresh token source, the type,
        /// the WiiUDevice hash when a device is given and the selector root and scope when a search
        /// is given. Fields not supplied keep the defaults of -1 and empty strings.
        /// </summary>
        private WiiURunningTask createRunningTask(WiiUTaskType type, DeviceSelector search, DeviceFound device)
        {
            var taskData = new WiiURunningTask();
            var tokenSource = new CancellationTokenSource();

            taskData.TaskType = type;
            taskData.TokenSource = tokenSource;
            if (device != null)
            {
                WiiUDevice wiiu = device.Device as WiiUDevice;
                if (wiiu == null)
                {
                    throw new ArgumentException("device");
                }
                taskData.DeviceHash = wiiu.HashCode;
            }
            // With a null search the root and scope stay empty, and CancelDiscover(null) builds an
            // All criterion, so such a discovery is cancelled only together with every other task.
            if (search != null)
            {
                taskData.SelectorRoot = search.root;
                taskData.SelectorScope = search.scope;
            }

            return taskData;
        }

        /// <summary>
        /// Runs on the worker thread. With no scope it first probes the default bridge using the
        /// short MINIMUM_FINDBRIDGE_TIMEOUT, then always runs a full search over the scope, which
        /// is null when absent. Both passes add to the same deviceList through
        /// FindbridgeAddAndReportCallback.
        /// </summary>
        private DiscoverDeviceResult discoverTask(DeviceSelector search, CancellationToken token, NDIHardwareDiscoverProgressEventHandler progress, NDIHardwareDiscoverCompletedEventHandler completion)
        {

            Debug.WriteLine("DiscoverAsync - SetUp");

            Cyletec.Mugen.WiiUMugenPlugin_Functions.Discover disc = new WiiUMugenPlugin_Functions.Discover();

            // Cancellation at this point ends the task before any search; the task was built with
            // this token, so it finishes Canceled and no progress or completion callback fires.
            token.ThrowIfCancellationRequested();

            String scope = null;

            if (search != null)
            {
                scope = search.scope;
            }
            List<DeviceFound> deviceList = new List<DeviceFound>();

            if (String.IsNullOrEmpty(scope))
            {
                String bridge = disc.default_bridge();

                if (bridge != null)
                {
                    // first just do a quick check on default bridge for speed
                    Func<WiiUDevice, bool> found = (i) =>
                    {
                        Debug.WriteLine("DiscoverAsync Callback - Found a device (1st try)");
                        return disc.FindbridgeAddAndReportCallback(progress, deviceList, search, i);
                    };
                    disc.findbridge(bridge, found, token, MINIMUM_FINDBRIDGE_TIMEOUT);
                }
            }

            // try and find all I can find
            Func<WiiUDevice, bool> foundAll = (i) => { return disc.FindbridgeAddAndReportCallback(progress, deviceList, search, i); };

            // Runs whether or not the quick probe found anything, with findbridge's own default
            // timeout.
            disc.findbridge(scope , foundAll, token);

            // The final progress report carries 100 and an empty list, marking the end rather than
            // adding devices. Completion reports cancellation from the token state instead of
            // throwing.
            lock (deviceList)
            {
                Debug.WriteLine("DiscoverAsync - Teardown");
                var result = new DiscoverDeviceResult();
                result.selector = search;
                result.devices = deviceList;
                if (progress != null)
                {
                    progress(this, new NDIHardwareDiscoverProgressEventArgs(100, new List<DeviceFound>()));
                }
                if (completion != null)
                {
                    completion(this, new NDIHardwareDiscoverCompletedEventArgs(result, token.IsCancellationRequested, null));
                }
                return result;
            }
        }

        /// <summary>
        /// Looks the device up again by IP address through the Discover indexer instead of using
        /// the stored DeviceFound data. It then builds a WiiUVersion from the fresh firmware and
        /// SDK strings and reports it.
        /// </summary>
        private DeviceVersion findVersionsTask(DeviceFound device, CancellationToken token, NDIHardwareVersionProgressEventHandler progress, NDIHardwareVersionCompletedEventHandler completion)
        {

            var tid = Thread.CurrentThread.ManagedThreadId;
            Debug.WriteLine("VersionAsync - SetUp");

            WiiUDevice dev = device.Device as WiiUDevice;
            token.ThrowIfCancellationRequested();

            // A payload that is not a WiiUDevice is reported as ArgumentNullException on device.
            if (device == null || dev == null)
                throw new ArgumentNullException("device");

            try
            {
                WiiUMugenPlugin_Functions.Discover disc = new WiiUMugenPlugin_Functions.Discover();

                WiiUDevice updatedDev = null;
                try
                {
                    // A FormatException from the lookup is rewrapped as ArgumentException with the
                    // localized invalid-address text and the original as inner exception.
                    updatedDev = disc[dev.ipaddr_s];
                }
                catch (System.FormatException fe)
                {
#pragma warning disable CA2208 // Instantiate argument exceptions correctly
                    throw new ArgumentException(Localization.WiiUPlugin_InvalidIPAddress, "device", fe);
#pragma warning restore CA2208 // Instantiate argument exceptions correctly
                }

                // A null result or a missing firmware string means the lookup found no usable
                // device, reported as ArgumentException.
                if (updatedDev == null || updatedDev.fwver_s == null)
                    throw new ArgumentException(Localization.WiiUPlugin_DeviceNotDiscovered, "device");

                String sdk = updatedDev.sdkver_s;
                // A missing SDK string does not fail the query: the localized error text goes to
                // CafeVersion in its place, so the firmware version is still reported.
                if (sdk == null)
                {
                    sdk = Localization.WiiUPlugin_MionPSError;
                }

                WiiUVersion version = new WiiUVersion();
                version.mionver = new MionVersion(updatedDev.fwver_s);
                version.cafever = new CafeVersion(sdk);

                DeviceVersion resultver = new DeviceVersion(device, version);

                // Exceptions from the progress handler are swallowed so completion and the return
                // still happen; exceptions from the completion handler are not caught and fault
                // the task.
                try
                {
                    if (progress != null)
                    {
                        progress.Invoke(this, new NDIHardwareVersionProgressEventArgs(100, resultver));
                    }
                }
                catch { }
                if (completion != null)
                {
                    completion(this, new NDIHardwareVersionCompletedEventArgs(resultver, token.IsCancellationRequested, null));
                }
                return resultver;
            }
            catch
            {
                // Rethrows unchanged, so the errors above surface as the task's exception.
                throw;
            }
        }

        /// <summary>
        /// Gathers three independent lists: firmware files, SDK version and menu-changer packages.
        /// Each sits in its own try block, so a failing source leaves only its list null. The
        /// finally block fires progress and completion even when an exception escapes.
        /// </summary>
        private DevicePotentialVersion findPotentialVersionsTask(DeviceFound device, EnvironmentSearchCriteria environment, CancellationToken token, NDIHardwarePotentialVersionProgressEventHandler progress, NDIHardwarePotentialVersionCompletedEventHandler completion)
        {
            WiiUPotentialVersions wiiuPotentialVer = new WiiUPotentialVersions();
            List<MionVersion> mionVersions = null;
            List<CafeVersion> cafeVersions = null;
            List<WiiUMenuVersion> wiiuMenuVersions = null;

            DevicePotentialVersion resultver = null;
            var tid = Thread.CurrentThread.ManagedThreadId;
            Debug.WriteLine("PotentialVersionAsync - SetUp");
            // Placed before the try, so a cancellation here skips the finally block and no
            // callbacks fire.
            token.ThrowIfCancellationRequested();

            try
            {
                if (device == null)
                    throw new ArgumentNullException("device");
                try
                {
                    // Example: a returned name fw.5.3.2.bin loses its extension to give fw.5.3.2.
                    // TrimStart then strips every leading f, w or dot character in any order,
                    // leaving 5.3.2.
                    var newFW = WiiUMugenPlugin_Functions.Update_MION.GetLatestBinFiles("fw.");
                    if (!String.IsNullOrEmpty(newFW))
                    {
                        newFW = Path.GetFileNameWithoutExtension(newFW);
                        newFW = newFW.TrimStart('f', 'w', '.');

                        mionVersions = new List<MionVersion>(1);
                        mionVersions.Add(new MionVersion(newFW));
                    }

                }
                catch { }
                wiiuPotentialVer.MionVersions = mionVersions;

                // CAFE
                try
                {
                    // The SDK version is looked up only when HostBridgePresent is true; a null
                    // environment makes environment.Root throw here, and the catch leaves the list
                    // null.
                    if (WiiUMugenPlugin_Functions.Update_MION.HostBridgePresent())
                    {
                        var sdkVersion = this.FindSDKVersion(environment.Root);
                        // FindSDKVersion returns null when no CAFE root or cafex.exe is found, but
                        // returns the localized unknown text for an unreadable version, so a
                        // non-empty unknown text still becomes a CafeVersion.
                        if (!string.IsNullOrEmpty(sdkVersion))
                        {
                            cafeVersions = new List<CafeVersion>(1);
                            cafeVersions.Add(new CafeVersion(sdkVersion));
                        }
                    }
                }
                catch { }
                wiiuPotentialVer.CafeVersions = cafeVersions;

                try
                {
                    // Each matching package path becomes one WiiUMenuVersion tied to the
                    // environment root; none are listed without a host bridge or when no files
                    // match.
                    string[] wumads = this.MenuChangerWumads(environment.Root);
                    if (WiiUMugenPlugin_Functions.Update_MION.HostBridgePresent() && wumads != null && wumads.Length > 0)
                    {
                        wiiuMenuVersions = new List<WiiUMenuVersion>(wumads.Length);
                        foreach (var ver in wumads)
                        {
                            wiiuMenuVersions.Add(new WiiUMenuVersion(environment.Root, ver));
                        }
                    }
                }
                catch { }

                wiiuPotentialVer.WiiUMenuVersions = wiiuMenuVersions;
                resultver = new DevicePotentialVersion(device, wiiuPotentialVer, environment);
                // Returning here still runs the finally block, which reports this same object.
                return resultver;
            }
            finally
            {
                // NOTE: will always return something that includes the environment
                // you may call progress from this contructor - just do not rely on the controls since your on the wrong thread.
                if (resultver == null)
                {
                    // Reached only when an exception escaped before resultver was set, for example
                    // with a null device. The partial result still carries the environment and any
                    // lists assigned so far, and the exception propagates after the callbacks.
                    resultver = new DevicePotentialVersion(device, wiiuPotentialVer, environment);
                }
                try
                {
                    if (progress != null)
                    {
                        progress.Invoke(this, new NDIHardwarePotentialVersionProgressEventArgs(100, resultver));
                    }
                }
                catch { }
                if (completion != null)
                {
                    // Completion exceptions are not caught here, and inside a finally block one
                    // would replace any exception already propagating.
                    completion(this, new NDIHardwarePotentialVersionCompletedEventArgs(resultver, token.IsCancellationRequested, null));
                }
            }
        }

        /// <summary>
        /// Returns null when no CAFE root, no cafex.exe or no CAFE_OS_SDK_VERSION token is found.
        /// It returns the formatted version when the next token parses as an unsigned integer, and
        /// the localized unknown text on any other failure, including a missing sdk_ver.h or the
        /// name being the last token.
        /// </summary>
        private String FindSDKVersion(String root)
        {
            String SDKVersion = null;
            try
            {
                String caferoot = WiiUMugenPlugin_Functions.Update_Util.Find_CAFE_ROOT(root);
                if (caferoot == null)
                    return null;

                String cafex = Path.Combine(caferoot, "system", "bin", "tool", "cafex.exe");
                String sdk_ver = Path.Combine(caferoot, "system", "include", "sdk_ver.h");
                if (!File.Exists(cafex))
                {
                    return null;
                }

                // Splits on space, tab and newline only, so the value is whichever token follows
                // the name.
                String[] tokens = File.ReadAllText(sdk_ver).Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                String findMe = "CAFE_OS_SDK_VERSION";
                int i = 0;
                foreach (var tok in tokens)
                {
                    if (tok.Equals(findMe))
                    {
                        SDKVersion = tokens[i + 1];
                        break;
                    }
                    i++;
                }
                if (SDKVersion != null)
                {
                    uint major_ver, minor_ver, patch_ver, sdk_version;
                    if (uint.TryParse(SDKVersion, out sdk_version))
                    {
                        // The integer packs the parts as decimal digits: 21104 gives major
                        // 21104/10000 = 2, minor 1104/100 = 11 and patch 4, formatted as 2.11.04
                        // with two-digit minor and patch.
                        major_ver = sdk_version / 10000;
                        minor_ver = ( sdk_version % 10000) / 100;
                        patch_ver = sdk_version % 100;
                        SDKVersion = String.Format("{0}.{1:D2}.{2:D2}", major_ver, minor_ver, patch_ver);
                    }
                    else
                    {
                        SDKVersion = Localization.WiiUPlugin_VersionUnknown;
                    }

                }
            }
            catch
            {
                SDKVersion = Localization.WiiUPlugin_VersionUnknown;
            }
            return SDKVersion;
        }

        /// <summary>
        /// Returns full paths of files matching wmc_*_ALL.wumad in the system, bin, ghs, cafe, boot
        /// folder under the CAFE root. It returns null when no root is found or the folder cannot
        /// be read.
        /// </summary>
        private String[] MenuChangerWumads(String root)
        {
            try
            {
                if (!String.IsNullOrEmpty(WiiUMugenPlugin_Functions.Update_Util.Find_CAFE_ROOT(root))) 
                {
                    return Directory.GetFiles(Path.Combine(WiiUMugenPlugin_Functions.Update_Util.Find_CAFE_ROOT(root), @"system", @"bin", @"ghs", @"cafe", @"boot"), "wmc_*_ALL.wumad");
                }
                else
                {
                    return null;
                }

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// All acts as a wildcard: as a search criterion it matches every record, and it is also
        /// the type of a record built with the parameterless constructor.
        /// </summary>
        private enum WiiUTaskType
        {
            Discover = 0,
            Versions = 1,
            PotentialVersions = 2,
            Update = 3,
            All = 4
        }

        private static object _taskDictionaryLock = new object();

        /// <summary>
        /// Appends under the static lock, creating the per-type list on first use; a null record is
        /// ignored and the list is not checked for duplicates.
        /// </summary>
        private void addTaskToStorage(WiiURunningTask taskData)
        {
            if (taskData == null)
            {
                return;
            }

            var tid = Thread.CurrentThread.ManagedThreadId;
            Debug.WriteLine("TaskStorage - Thread: {0} - Add Started", tid);

            lock (_taskDictionaryLock)
            {
                if (_wiiURunningTasksList == null)
                {
                    _wiiURunningTasksList = new Dictionary<WiiUTaskType, List<WiiURunningTask>>();
                }
                var theType = taskData.TaskType;
                List<WiiURunningTask> taskList = null;

                if (_wiiURunningTasksList.ContainsKey(theType))
                {
                    taskList = _wiiURunningTasksList[theType];
                }
                else
                {
                    taskList = new List<WiiURunningTask>();
                    _wiiURunningTasksList.Add(theType, taskList);
                }
                taskList.Add(taskData);
            }

            Debug.WriteLine("TaskStorage - Thread: {0} - Add Ended", tid);
        }

        /// <summary>
        /// Removes by reference, since WiiURunningTask does not override Equals. It does nothing
        /// when a cancel already removed the record or cancelAllTasks cleared the dictionary. Each
        /// task's continuation calls it.
        /// </summary>
        private void removeTaskFromStorage(WiiURunningTask taskData)
        {
            var tid = Thread.CurrentThread.ManagedThreadId;
            Debug.WriteLine("TaskStorage - Thread: {0} - Remove Started", tid);

            lock (_taskDictionaryLock)
            {
                if (_wiiURunningTasksList == null || _wiiURunningTasksList.Count == 0 || taskData == null)
                {
                    return;
                }
                var theType = taskData.TaskType;
                if (!_wiiURunningTasksList.ContainsKey(theType))
                {
                    return;
                }
                List<WiiURunningTask> taskList = _wiiURunningTasksList[theType];
                if (taskList == null || taskList.Count == 0)
                {
                    return;
                }
                if (taskList.Contains(taskData))
                {
                    taskList.Remove(taskData);
                }
            }

            Debug.WriteLine("TaskStorage - Thread: {0} - Remove Ended", tid);
        }


        /// <summary>
        /// Describes what to cancel; fields the chosen constructor does not set default to -1 and
        /// empty strings.
        /// </summary>
        private class WiiUTaskSeachCriteria
        {
            public WiiUTaskSeachCriteria(WiiUTaskType type)
            {
                this.TaskType = type;
                DeviceHash = -1;
                SelectorRoot = string.Empty;
                SelectorScope = string.Empty;
            }

            /// <summary>
            /// Rejects a device whose payload is not a WiiUDevice, as createRunningTask does, so
            /// cancel calls for such devices throw rather than match nothing.
            /// </summary>
            public WiiUTaskSeachCriteria(WiiUTaskType type, DeviceFound device)
            {
                WiiUDevice wiiu = device.Device as WiiUDevice;
                if (wiiu == null)
                {
                    throw new ArgumentException("device");
                }
                this.TaskType = type;
                this.DeviceHash = wiiu.HashCode;
                SelectorRoot = string.Empty;
                SelectorScope = string.Empty;
            }

            /// <summary>
            /// Root and scope are stored as given, including null; IsMatch compares them with
            /// string equality against the values the record copied from its selector.
            /// </summary>
            public WiiUTaskSeachCriteria(WiiUTaskType type, string selectorRoot, string selectorScope)
            {
                this.TaskType = type;
                this.DeviceHash = -1;
                SelectorRoot = selectorRoot;
                SelectorScope = selectorScope;
            }

            public String SelectorRoot { get; private set; }

            public String SelectorScope { get; private set; }

            public int DeviceHash { get; private set; }

            public WiiUTaskType TaskType { get; private set; }
        }

        private class WiiURunningTask
        {
            public WiiURunningTask()
            {
                TaskType = WiiUTaskType.All;
                TokenSource = null;
                DeviceHash = -1;
                SelectorRoot = string.Empty;
                SelectorScope = string.Empty;
            }

            public WiiURunningTask(WiiUTaskType type, DeviceFound device, CancellationTokenSource token)
            {
                WiiUDevice wiiu = device.Device as WiiUDevice;
                if (wiiu == null)
                {
                    throw new ArgumentException("device");
                }
                this.TaskType = type;
                this.TokenSource = token;
                this.DeviceHash = wiiu.HashCode;
                SelectorRoot = string.Empty;
                SelectorScope = string.Empty;
            }

            public WiiURunningTask(WiiUTaskType type, String selectorRoot, String selectorScope, CancellationTokenSource token)
            {
                this.TaskType = type;
                this.TokenSource = token;
                DeviceHash = -1;
                SelectorRoot = selectorRoot;
                SelectorScope = selectorScope;
            }

            /// <summary>
            /// Null criteria never match, an All criterion always matches and a type mismatch never
            /// matches. Discover records then compare root and scope, while every other type
            /// compares DeviceHash. Example: a Versions criterion with hash 42 matches a Versions
            /// record with DeviceHash 42 but not an Update record with the same hash.
            /// </summary>
            public bool IsMatch(WiiUTaskSeachCriteria search)
            {
                if (search == null)
                {
                    return false;
                }
                if (search.TaskType == WiiUTaskType.All)
                {
                    return true;
                }

                if (TaskType != search.TaskType)
                {
                    return false;
                }
                bool result = false;

                if (TaskType == WiiUTaskType.Discover)
                {
                    if (this.SelectorRoot == search.SelectorRoot && this.SelectorScope == search.SelectorScope)
                    {
                        result = true;
                    }
                }
                else
                {
                    if (this.DeviceHash == search.DeviceHash)
                    {
                        result = true;
                    }
                }

                return result;
            }

            public String SelectorRoot { get; set; }

            public String SelectorScope { get; set; }

            public int DeviceHash { get; set; }

            public WiiUTaskType TaskType { get; set; }

            public CancellationTokenSource TokenSource { get; set; }
        }

        /// <summary>
        /// Runs entirely under the static lock; the All branch calls cancelAllTasks, which takes
        /// the same lock again, and Monitor allows that on the same thread.
        /// </summary>
        private void cancelRunningTask(WiiUTaskSeachCriteria search)
        {
            var tid = Thread.CurrentThread.ManagedThreadId;
            Debug.WriteLine("TaskStorage - Thread: {0} - Cancel Started", tid);
            lock (_taskDictionaryLock)
            {
                var theType = search.TaskType;

                // WiiUTaskType.All matches every task, so every task of every type is cancelled.
                if (theType == WiiUTaskType.All)
                {
                    cancelAllTasks();
                    return;
                }

                // Other criteria look the list up under their own type.
                if (_wiiURunningTasksList == null || _wiiURunningTasksList.Count == 0 || !_wiiURunningTasksList.ContainsKey(theType))
                {
                    return;
                }
                List<WiiURunningTask> taskList = _wiiURunningTasksList[theType];

                // find a matching task
                WiiURunningTask task = null;
                // Only the first match is cancelled; if two tasks of one type were started for the
                // same device or selector, a second call is needed for the other.
                foreach (var rTask in taskList)
                {
                    if (rTask.IsMatch(search))
                    {
                        task = rTask;
                        break;
                    }
                }

                if (task != null)
                {
                    // Removed before Cancel, so the record is gone even if Cancel throws; the
                    // task's continuation later finds nothing to remove.
                    taskList.Remove(task);
                    try
                    {
                        // Cancel runs registered callbacks synchronously and wraps their
                        // exceptions in AggregateException, which is ignored here.
                        task.TokenSource.Cancel();
                    }
                    catch (ObjectDisposedException) { } // this happens if we delete the task before the call back function is fired - can be ignored
                    catch (AggregateException) { }
                }
            }
            Debug.WriteLine("TaskStorage - Thread: {0} - Cancel Finished", tid);
        }

        /// <summary>
        /// Cancels every stored token source that is not null, then empties the dictionary, so the
        /// continuations' later removals find nothing.
        /// </summary>
        private void cancelAllTasks()
        {
            var tid = Thread.CurrentThread.ManagedThreadId;
            Debug.WriteLine("TaskStorage - Thread: {0} - CancelAll Started", tid);
            lock (_taskDictionaryLock)
            {
                if (_wiiURunningTasksList == null || _wiiURunningTasksList.Count == 0)
                {
                    return;
                }

                foreach (var task in _wiiURunningTasksList.Values)
                {
                    foreach (var rTask in task)
                    {
                        if (rTask.TokenSource != null)
                        {
                            try
                            {
                                rTask.TokenSource.Cancel();
                            }
                            catch (ObjectDisposedException) { } // this happens if we delete the task before the call back function is fired - can be ignored
                            catch (AggregateException) { }
                        }
                    }
                }
                _wiiURunningTasksList.Clear();

            }
            Debug.WriteLine("TaskStorage - Thread: {0} - CancelAll Finished", tid);
        }
        #endregion
        #endregion


        #region NDIHardware functions + support

        /// <summary>
        /// Captures the caller's culture and UI culture and applies them on the worker thread, so
        /// localized text built there matches the caller. The continuation is attached and the
        /// record stored before Start, so a task that ends at once cannot remove its record before
        /// it is added.
        /// </summary>
        public Task<DiscoverDeviceResult> DiscoverAsync(DeviceSelector search, NDIHardwareDiscoverProgressEventHandler progress, NDIHardwareDiscoverCompletedEventHandler completion)
        {
            lock (_discoverLock)
            {
                var taskRecord = createRunningTask(WiiUTaskType.Discover, search, null);
                var culture = Thread.CurrentThread.CurrentCulture;
                var uiCulture = Thread.CurrentThread.CurrentUICulture;

                // Because the token is passed to the Task constructor, cancelling before the task
                // runs makes it Canceled without running discoverTask.
                var task = new Task<DiscoverDeviceResult>(() =>
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = uiCulture;
                    return discoverTask(search, taskRecord.TokenSource.Token, progress, completion);
                }, taskRecord.TokenSource.Token);

                // Runs for any outcome, including faults and cancellation, since no continuation
                // options are given.
                task.ContinueWith((t) => { removeTaskFromStorage(taskRecord); });
                addTaskToStorage(taskRecord);
                task.Start();
                return task;
            }
        }

        /// <summary>
        /// Follows the DiscoverAsync pattern. The record is keyed on Device as it is now, while
        /// findVersionsTask reads Device again when the worker runs, so a SetDevice in between
        /// changes what is queried.
        /// </summary>
        public Task<DeviceVersion> VersionsAsync(NDIHardwareVersionProgressEventHandler progress, NDIHardwareVersionCompletedEventHandler completion)
        {
            lock (_versionLock)
            {
                var taskRecord = createRunningTask(WiiUTaskType.Versions, null, Device);
                var culture = Thread.CurrentThread.CurrentCulture;
                var uiCulture = Thread.CurrentThread.CurrentUICulture;

                var task = new Task<DeviceVersion>(() =>
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = uiCulture;
                    return findVersionsTask(Device, taskRecord.TokenSource.Token, progress, completion);
                }, taskRecord.TokenSource.Token);

                task.ContinueWith((t) => { removeTaskFromStorage(taskRecord); });
                addTaskToStorage(taskRecord);
                task.Start();
                return task;
            }
        }

        /// <summary>
        /// Follows the same pattern; the record is keyed on the current Device's hash and
        /// environment is passed through unchanged.
        /// </summary>
        public Task<DevicePotentialVersion> PotentialVersionsAsync(EnvironmentSearchCriteria environment, NDIHardwarePotentialVersionProgressEventHandler progress, NDIHardwarePotentialVersionCompletedEventHandler completion)
        {
            lock (_potentialVersionLock)
            {
                var taskRecord = createRunningTask(WiiUTaskType.PotentialVersions, null, Device);
                var culture = Thread.CurrentThread.CurrentCulture;
                var uiCulture = Thread.CurrentThread.CurrentUICulture;

                var task = new Task<DevicePotentialVersion>(() =>
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = uiCulture;
                    return findPotentialVersionsTask(Device, environment, taskRecord.TokenSource.Token, progress, completion);
                }, taskRecord.TokenSource.Token);

                task.ContinueWith((t) => { removeTaskFromStorage(taskRecord); });
                addTaskToStorage(taskRecord);
                task.Start();
                return task;
            }
        }

        /// <summary>
        /// Follows the same task pattern for an update. In Graphical mode, an update whose version
        /// is exactly a WiiUMenuVersion first needs the user's consent; the update then runs with
        /// the shared settings.
        /// </summary>
        public Task UpdateAsync(DevicePotentialVersion version, bool optimizeForSerializedUpdates, NDIHardwareUpdateProgressEventHandler progress, NDIHardwareUpdateCompletedEventHandler completion)
        {
            // Dereferences Device now, so a null Device throws NullReferenceException at the call
            // rather than inside the task.
            _ = Device.Device;

            lock (_updateLock)
            {
                var taskRecord = createRunningTask(WiiUTaskType.Update, null, Device);
                var culture = Thread.CurrentThread.CurrentCulture;
                var uiCulture = Thread.CurrentThread.CurrentUICulture;

                var task = new Task(() =>
                {
                    // The GetType comparison matches the exact type only, not subclasses of
                    // WiiUMenuVersion.
                    if (Mode == PluginMode.Graphical && version.version.GetType() == typeof(WiiUMenuVersion))
                        confirmMenuChange();
                    // The warning dialog (WPF) is compiled on its own, so this task also runs where WPF does not load.
                    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                    void confirmMenuChange()
                    {
                        // Double-checked on the shared settings, so among concurrent updates only
                        // one shows the dialog; the others wait on SynchronizationObject and then
                        // act on the recorded answer.
                        if (!_globalSettings.IsMenuChangerWarningDisplayed && !_globalSettings.IsCancelled)
                        {
                            lock (_globalSettings.SynchronizationObject)
                            {
                                if (!_globalSettings.IsMenuChangerWarningDisplayed && !_globalSettings.IsCancelled)
                                {
                                    // Applied here, before the localized title and message below
                                    // are read.
                                    Thread.CurrentThread.CurrentCulture = culture;
                                    Thread.CurrentThread.CurrentUICulture = uiCulture;

                                    // The worker blocks on this event until one of the three
                                    // button commands sets it after the UI thread has shown the
                                    // dialog.
                                    var userInputEvent = new AutoResetEvent(false);
                                    var warningDialog = new MessageBoxControlViewModel((IView)null);
                                    warningDialog.DialogTitle = Localization.WiiUPlugin_WarningTitle;
                                    warningDialog.DialogMessage = Localization.WiiUPlugin_MenuChangerWarning;
                                    warningDialog.CopyToClipboardVisible = false;
                                    warningDialog.ShowYesNo = true;
                                    warningDialog.ShowOk = false;

                                    // Button2 maps to OK, Button1 to No and Button0 to Yes; only
                                    // No stops the update.
                                    warningDialog.Button2Command = new RelayCommand(() =>
                                    {
                                        warningDialog.Result = MessageBoxResult.OK;
                                        warningDialog.DialogView.ViewClose();
                                        userInputEvent.Set();
                                    });
                                    warningDialog.Button1Command = new RelayCommand(() =>
                                    {
                                        warningDialog.Result = MessageBoxResult.No;
                                        warningDialog.DialogView.ViewClose();
                                        userInputEvent.Set();
                                    });
                                    warningDialog.Button0Command = new RelayCommand(() =>
                                    {
                                        warningDialog.Result = MessageBoxResult.Yes;
                                        warningDialog.DialogView.ViewClose();
                                        userInputEvent.Set();
                                    });

                                    generateDialogEvent(warningDialog);
                                    // Waits with no timeout while holding SynchronizationObject,
                                    // so other menu-change updates also wait until the user
                                    // answers.
                                    userInputEvent.WaitOne();

                                    MessageBoxResult answer = warningDialog.Result;
                                    warningDialog.Cleanup();
                                    if (answer == MessageBoxResult.No)
                                    {
                                        // IsCancelled stays true on this settings object, so every
                                        // later menu-change update through it is refused until a
                                        // configure call replaces the settings. This exception
                                        // carries no token, so the task ends Faulted rather than
                                        // Canceled.
                                        _globalSettings.IsCancelled = true;
                                        throw new OperationCanceledException();
                                    }
                                    // Only a Yes or OK answer reaches here; from then on no update
                                    // through these settings shows the warning again.
                                    _globalSettings.IsMenuChangerWarningDisplayed = true;
                                }
                            }
                        }
                        // Stops updates that waited out or skipped the dialog after another
                        // update's No answer.
                        if (_globalSettings.IsCancelled)
                        {
                            throw new OperationCanceledException();
                        }
                    }

                    var update = new WiiUMugenPlugin_Functions.Update();
                    // Passes the device, target version, this task's token, the serialization
                    // hint, the shared settings and both callbacks to PerformUpdate; this method
                    // itself reports neither progress nor completion.
                    update.PerformUpdate(new WiiUMugenPlugin_Functions.UpdateConfiguration()
                    {
                        Device = Device,
                        UpdateVersion = version,
                        CancellationToken = taskRecord.TokenSource.Token,
                        OptimizeForSerializedUpdates = optimizeForSerializedUpdates,
                        GlobalSettings = _globalSettings,
                        ProgressHandler = progress,
                        CompletionHandler = completion
                    });
                }, taskRecord.TokenSource.Token);

                // Uses the same order as DiscoverAsync: the continuation is attached and the
                // record stored before Start.
                task.ContinueWith((t) => { removeTaskFromStorage(taskRecord); });
                addTaskToStorage(taskRecord);
                task.Start();
                return task;
            }
        }

        #endregion

    }
}
