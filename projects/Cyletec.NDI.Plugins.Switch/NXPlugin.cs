namespace Cyletec.NDI.Plugins.NX
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;

    using Cyletec.NDI.Plugins.NX.ViewModels;
    using Cyletec.NDI.Utilities;

    using Cyletec.Mugen;

    using Unity;
    using Unity.Resolution;

    /// <summary>
    /// Cyletec Switch plugin.
    /// </summary>
    public class NXPlugin : IMugenUIPlugin, IMugenPlugin, IMugenShellPlugin
    {
        #region Readonly & Static Fields

        private static Semaphore globalSemaphore = new Semaphore(MAX_CONCURRENT_UPDATES, MAX_CONCURRENT_UPDATES);

        /// <summary>
        /// The platform identifier.
        /// </summary>
        public static readonly Guid PlatformId = new Guid("BB16DFB7-4F95-4C40-8473-32294679C994");

        #endregion

        #region Constants

        /// <summary>
        /// The name of initialization executable for usb devices.
        /// </summary>
        public const string InitializeSdevExe = "InitializeSdev.exe";

        /// <summary>
        /// The name of initialization executable for usb devices.
        /// </summary>
        public const string InitializeEdevExe = "InitializeEdev.exe";

        /// <summary>
        /// The name of initialization executable for HDEV devices.
        /// </summary>
        public const string InitializeHdevEve = "InitializeHdev.exe";

        /// <summary>
        /// The HDEV device prefix.
        /// </summary>
        public const string HdevSerialPrefix = "XJL";

        /// <summary>
        /// The SDK root environment variable name.
        /// </summary>
        public const string NSDKROOT_ENVVAR = "CYLETEC_SDK_ROOT";

        /// <summary>
        /// The SDK root folder name.
        /// </summary>
        public const string CyletecSDKRootName = "CyletecSDK";

        /// <summary>
        /// The firmware resource directory below the SDK root.
        /// </summary>
        public static readonly string ResourceDirectoryBase = Path.Combine("Resources", "Firmwares", "NX");

        /// <summary>
        /// The firmware version file name.
        /// </summary>
        public const string FirmwareVersionFile = "FirmwareVersion.txt";

        /// <summary>
        /// The maximum concurrent updates
        /// </summary>
        private const int MAX_CONCURRENT_UPDATES = 1;

        /// <summary>
        /// The minimum findbridge timeout.
        /// </summary>
        private const int MINIMUM_FINDBRIDGE_TIMEOUT = 5000;

        /// <summary>
        /// The marker of firmware version lines in the firmware version file.
        /// </summary>
        private const string FirmwareVersionString = "NN_FIRMWARE_VERSION";

        /// <summary>
        /// The firmware version folder name format.
        /// </summary>
        private const string VersionFormatRegex = "([^.]+).([^.]+).([0-9]+)\\w*";

        #endregion

        #region Public Events

        /// <summary>
        /// The wizard UI event.
        /// </summary>
        public event Action<IMugenStateMachineNode> WizardUIEvent;

        /// <summary>
        /// The dialog UI event.
        /// </summary>
        public event Action<IWizardDialogNode> DialogUIEvent;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Init new instance of the <see cref="NXPlugin"/> class.
        /// </summary>
        /// <param name="pluginMode">
        /// Plugin mode.
        /// </param>
        public NXPlugin(PluginMode pluginMode)
        {
            // Each BindingPath is a property name on the bound device rows, so renaming a row
            // property breaks the column unless this string changes too.
            this.Columns = new List<DeviceColumn>
                               {
                                   new DeviceColumn
                                       {
                                           BindingPath = "Name",
                                           DisplayTextEn = "Name"
                                       },
                                   new DeviceColumn
                                       {
                                           BindingPath = "Type",
                                           DisplayTextEn = "Type"
                                       },
                                   new DeviceColumn
                                       {
                                           BindingPath = "Location",
                                           DisplayTextEn = "Location"
                                       },   
                                   new DeviceColumn
                                       {
                                           BindingPath = "Serial",
                                           DisplayTextEn = "Serial"
                                       }
                               };
            this.Mode = pluginMode;
        }
        #endregion

        private Task _updateTask = null;
        private CancellationTokenSource _updateCancellation = null;
        private Task<DiscoverDeviceResult> _discoveryTask = null;
        private CancellationTokenSource _discoveryCancellation = null;

        /// <summary>
        /// Compares firmware version strings.
        /// </summary>
        private class FirmwareVersionComparer : IComparer<string>
        {
            public int Compare(string versionStr1, string versionStr2)
            {
                // Orders by the three captured parts as integers, not as text: "10.0.0" sorts
                // after "5.1.0", and a trailing word suffix is ignored, so "5.0.0a" equals
                // "5.0.0".
                var regex = new Regex(VersionFormatRegex);
                var version1 = regex.Match(versionStr1);
                var version2 = regex.Match(versionStr2);
                Debug.Assert(version1.Groups.Count == 4);
                Debug.Assert(version2.Groups.Count == 4);
                for (var i = 0; i < 3; i++)
                {
                    if (int.Parse(version1.Groups[i + 1].Value) > int.Parse(version2.Groups[i + 1].Value))
                    {
                        return 1;
                    }

                    if (int.Parse(version1.Groups[i + 1].Value) < int.Parse(version2.Groups[i + 1].Value))
                    {
                        return -1;
                    }
                }

                return 0;
            }
        }

        #region Public Methods And Operators

        /// <summary>
        /// Run external tool process.
        /// </summary>
        /// <param name="toolLocation">
        /// The tool location.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        /// <param name="waitTimeInSeconds">
        /// The wait time in seconds.
        /// </param>
        /// <param name="externalHandler">
        /// The external handler. 
        /// </param>
        /// <returns>
        /// Returns the output of the tool process. 
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when File doesn't exist at the given Directory.
        /// </exception>
        public static string RunExternalTools(
            string toolLocation, 
            string arguments, 
            uint waitTimeInSeconds = 10, 
            DataReceivedEventHandler externalHandler = null)
        {
            // A null, empty or missing tool path throws ArgumentNullException, whichever of the
            // three it is.
            if (string.IsNullOrEmpty(toolLocation) || !File.Exists(toolLocation))
            {
                throw new ArgumentNullException(nameof(toolLocation));
            }

            var result = string.Empty;
            try
            {
                var proc = new Process();
                var startInfo = new ProcessStartInfo(toolLocation)
                                    {
                                        WorkingDirectory =
                                            Path.GetDirectoryName(toolLocation), 
                                        Arguments = arguments, 
                                        ErrorDialog = false, 
                                        UseShellExecute = false, 
                                        RedirectStandardOutput = true, 
                                        CreateNoWindow = true
                                    };
                var sb = new StringBuilder();
                DataReceivedEventHandler nxcommandhandler = (s, e) =>
                    {
                        if (e != null && e.Data != null)
                        {
                            sb.AppendLine(e.Data);
                        }
                    };
                proc.OutputDataReceived += nxcommandhandler;
                if (externalHandler != null)
                {
                    proc.OutputDataReceived += externalHandler;
                }

                proc.StartInfo = startInfo;
                proc.Start();
                proc.BeginOutputReadLine();
                // The timeout is in milliseconds, so the default of 10 seconds gives 10000. Only
                // standard output is captured; standard error is not redirected.
                if (!proc.WaitForExit(1000 * (int)waitTimeInSeconds))
                {
                    if (!proc.HasExited)
                    {
                        proc.CancelOutputRead();
                        proc.OutputDataReceived -= nxcommandhandler;
                        if (externalHandler != null)
                        {
                            proc.OutputDataReceived -= externalHandler;
                        }

                        result = sb.ToString();
                        proc.Kill();
                    }
                }

                proc.WaitForExit();
                proc.OutputDataReceived -= nxcommandhandler;
                if (externalHandler != null)
                {
                    proc.OutputDataReceived -= externalHandler;
                }

                proc.Close();
                proc = null;
                result = sb.ToString();
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// The get initialize sdev exe path.
        /// </summary>
        /// <param name="sdkRoot">
        /// The sdk root.
        /// </param>
        /// <exception cref="HardwareException">
        /// Thrown when Null root directory path
        /// OR
        /// Thrown when Invalid root directory path
        /// </exception>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GetInitializeSdevExePath(string sdkRoot)
        {
            if (string.IsNullOrEmpty(sdkRoot))
            {
                throw new HardwareException("Invalid sdk root.");
            }

            // The tool is looked up in Tools\CommandLineTools below the SDK root; a missing file
            // throws HardwareException rather than returning a path.
            var initializePath = Path.Combine(sdkRoot, "Tools", "CommandLineTools", InitializeSdevExe);
            if (!File.Exists(initializePath))
            {
                throw new HardwareException(string.Format("{0} not found.", InitializeSdevExe));
            }

            return initializePath;
        }

        /// <summary>
        /// The get initialize path for usb device.
        /// </summary>
        /// <param name="sdkRoot">
        /// The sdk root.
        /// </param>
        /// <param name="serial">
        /// The serial.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        /// <exception cref="HardwareException">
        /// Thrown when Null root directory path
        /// OR
        /// Thrown when Invalid root directory path
        /// </exception>
        public static string GetInitializePathForUSBDevice(string sdkRoot, string serial = "")
        {
            if (string.IsNullOrEmpty(sdkRoot))
            {
                throw new HardwareException("Invalid sdk root.");
            }

            var initializeExe = InitializeEdevExe;
            // Serials starting with HdevSerialPrefix select the HDEV tool; every other serial,
            // including the empty default, selects the EDEV tool.
            if (serial.StartsWith(HdevSerialPrefix))
            {
                initializeExe = InitializeHdevEve;
            }

            var initializePath = Path.Combine(sdkRoot, "Tools", "CommandLineTools", initializeExe);
            if (!File.Exists(initializePath))
            {
                throw new HardwareException(string.Format("{0} not found.", initializeExe));
            }

            return initializePath;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the found hardware device associated with this plugin.
        /// </summary>
        public DeviceFound Device { get; protected set; }

        /// <summary>
        /// Gets the the current device selector used to limit the search.
        /// </summary>
        public DeviceSelector Search { get; protected set; }

        /// <summary>
        /// Gets or sets the last shell node, before transitioning to some UI plugin mode.
        /// </summary>
        public IMugenStateMachineNode LastNonPluginNode { get; private set; }

        #endregion

        #region Implemented Interfaces

        #region IMugenUIPlugin

        /// <summary>
        /// Gets the unique identifier for this plugin type.
        /// </summary>
        public string PluginType
        {
            get
            {
                return "Switch";
            }
        }

        /// <summary>
        /// Gets the name for this plugin.
        /// </summary>
        public string PluginName
        {
            get
            {
                return "Cyletec Switch plugin";
            }
        }

        /// <summary>
        /// Gets a representative version of this plugin.
        /// Typically, the version will correspond to support for a version of the underlying SDK.
        /// </summary>
        public Version PluginVersion
        {
            get
            {
                return new Version(1, 6, 0, 0);
            }
        }

        /// <summary>
        /// Gets the platform (taken from the MugenMetadata.xml) for this plugin.
        /// </summary>
        public Guid Platform
        {
            get
            {
                return PlatformId;
            }
        }

        /// <summary>
        /// Gets a value representing hash code for this plugin.
        /// </summary>
        public int HashCode
        {
            get
            {
                return this.GetHashCode();
            }
        }

        /// <summary>
        /// Gets the Mugen plugin mode with which this plugin was constructed.
        /// </summary>
        public PluginMode Mode { get; private set; }

        #endregion

        #region IMugenShellPlugin

        /// <summary>
        /// Gets the hardware state object.
        /// </summary>
        public HardwareState HardwareState { get; private set; }

        /// <summary>
        /// Gets the UI application state object.
        /// </summary>
        public IApplicationContext UIAppState { get; private set; }

        /// <summary>
        /// Gets the application state object.
        /// </summary>
        public IApplicationContext AppState { get; private set; }

        /// <summary>
        /// Followed by Plugins ConfigureForShellInterface.
        /// Determines the configuration view model for the device selected.
        /// </summary>
        /// <param name="hwState">
        /// Current Hardware State.
        /// </param>
        /// <param name="appState">
        /// Current Application State.
        /// </param>
        /// <returns>
        /// The <see cref="WizardControlViewModelBase"/>.
        /// </returns>
        public WizardControlViewModelBase ConfigureForGraphicalInterface(HardwareState hwState, IApplicationContext appState)
        {
            return appState.Services.Resolve<NXConfigurationViewModel>(new ParameterOverride("hwState", hwState));
        }

        /// <summary>
        /// The set device.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <exception cref="HardwareException">
        /// Thrown when: Null Hardware Exception
        /// OR: Thrown when device already has a plugin assigned.
        /// </exception>
        public void SetDevice(DeviceFound device)
        {
            if (device == null)
            {
                throw new HardwareException("device");
            }

            // Plugins are matched by HashCode, which is GetHashCode of the instance. Assigning the
            // same plugin again is allowed, while a different plugin throws.
            if (device.plugin != null && device.plugin.HashCode != this.HashCode)
            {
                throw new HardwareException("Device already has a plugin assigned.");
            }

            this.Device = device;
            device.plugin = this;
        }

        /// <summary>
        /// The configure for command line interface in shell plugin.
        /// </summary>
        /// <param name="appState">
        /// The application state.
        /// </param>
        public void ConfigureForShellInterface(IApplicationContext appState)
        {
            Argument.ValidateNotNull(() => appState);
            this.UIAppState = null;
            if (appState != null)
            {
                this.UIAppState = appState;
            }

            this.AppState = appState;
        }

        #endregion

        #region IMugenPlugin

        /// <summary>
        /// The discover async.
        /// </summary>
        /// <param name="search">
        /// The search.
        /// </param>
        /// <param name="progress">
        /// The progress.
        /// </param>
        /// <param name="completion">
        /// The completion.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<DiscoverDeviceResult> DiscoverAsync(
            DeviceSelector search, 
            NDIHardwareDiscoverProgressEventHandler progress, 
            NDIHardwareDiscoverCompletedEventHandler completion)
        {
            // Each call replaces the token source, so CancelDiscover reaches only the latest
            // discovery. The token passed to Task.Run only prevents a start that has not happened
            // yet; findbridge gets the same token so it can stop a run in progress.
            this._discoveryCancellation = new CancellationTokenSource();
            this._discoveryTask = Task.Run<DiscoverDeviceResult>(
                () =>
                {
                    string sdkRoot = null;
                    if (search != null)
                    {
                        sdkRoot = search.scope;
                    }

                    var devices = new List<DeviceFound>();
                    var usbDiscover = new NXUSBDiscover();
                    // USB devices are found synchronously before the network search, so they are
                    // in the list before findbridge callbacks add more.
                    usbDiscover.FindDevices(progress, devices, search);
                    var disc = new NXDiscover();
                    // The network search is given 25000 ms, above MINIMUM_FINDBRIDGE_TIMEOUT.
                    disc.findbridge(
                        sdkRoot, 
                        i => disc.FindbridgeAddAndReportCallback(progress, devices, search, i), 
                        this._discoveryCancellation.Token, 
                        25000, 
                        null);
                    // The lock is on the same list the findbridge callback adds to, so the result
                    // is built while no callback is adding.
                    lock (devices)
                    {
                        var result = new DiscoverDeviceResult { selector = search, devices = devices };
                        if (progress != null)
                        {
                            // The final 100% progress carries an empty list; the collected devices
                            // are in result.devices.
                            progress(this, new NDIHardwareDiscoverProgressEventArgs(100, new List<DeviceFound>()));
                        }

                        if (completion != null)
                        {
                            completion(this, new NDIHardwareDiscoverCompletedEventArgs(result, false));
                        }

                        return result;
                    }
                }, 
                this._discoveryCancellation.Token);
            return this._discoveryTask;
        }

        /// <summary>
        /// The versions async.
        /// </summary>
        /// <param name="progress">
        /// The progress.
        /// </param>
        /// <param name="completion">
        /// The completion.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<DeviceVersion> VersionsAsync(NDIHardwareVersionProgressEventHandler progress, NDIHardwareVersionCompletedEventHandler completion)
        {
            // The task is created cold and started explicitly, so the method never returns a task
            // that has not been started.
            var t = new Task<DeviceVersion>(
                () =>
                    {
                        // A device that is not an NXSDEV, or has no version strings, shows "N/A"
                        // for the missing SDK and bridge versions.
                        var dev = Device.Device as NXSDEV;
                        var devkitVersion = dev?.sdkver_s;
                        if (String.IsNullOrEmpty(devkitVersion))
                        {
                            devkitVersion = "N/A";
                        }

                        var hbVersion = new NXHotBridgeVersion(dev?.fwver_s);
                        if (String.IsNullOrEmpty(hbVersion.Version))
                        {
                            hbVersion.Version = "N/A";
                        }

                        var result = new DeviceVersion(Device, new NXVersion { SdkVersion = new NXSdkVersion(devkitVersion), HotBridgeVersion = hbVersion });
                        if (progress != null)
                        {
                            progress(this, new NDIHardwareVersionProgressEventArgs(100, result));
                        }

                        if (completion != null)
                        {
                            completion(this, new NDIHardwareVersionCompletedEventArgs(result, false));
                        }

                        return result;
                    });
            t.Start();
            return t;
        }

        /// <summary>
        /// The potential versions async.
        /// </summary>
        /// <param name="environment">
        /// The environment.
        /// </param>
        /// <param name="progress">
        /// The progress.
        /// </param>
        /// <param name="completion">
        /// The completion.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task<DevicePotentialVersion> PotentialVersionsAsync(
            EnvironmentSearchCriteria environment, 
            NDIHardwarePotentialVersionProgressEventHandler progress, 
            NDIHardwarePotentialVersionCompletedEventHandler completion)
        {
            var t = new Task<DevicePotentialVersion>(
                () =>
                    {
                        try
                        {
                            // The SDK folder name is appended to the environment root, and that
                            // folder is also the root for the initialization tool.
                            var root = Path.Combine(environment.Root, CyletecSDKRootName);
                            var versions = this.EnumerateAllVersions(root);
                            var result = new DevicePotentialVersion(this.Device, versions, environment);

                            if (progress != null)
                            {
                                progress(this, new NDIHardwarePotentialVersionProgressEventArgs(result));
                            }

                            return result;
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.Log(new HardwareException(ex.Message, ex), true);
                            throw;
                        }
                        finally
                        {
                            // Completion is raised from finally with a null argument, both after a
                            // result is returned and after an exception, which then faults the task.
                            // The result reaches callers through progress and the task.
                            if (completion != null)
                            {
                                completion(this, new NDIHardwarePotentialVersionCompletedEventArgs(null));
                            }
                        }

                        return null;
                    });
            t.Start();
            return t;
        }

        /// <summary>
        /// Process firmware version file.
        /// </summary>
        /// <param name="root">
        /// The root.
        /// </param>
        /// <param name="file">
        /// The file.
        /// </param>
        /// <returns>
        /// The <see cref="NXPotentialVersions"/>.
        /// </returns>
        private NXPotentialVersions ProcessFirmwareVersionFile(string root, string file)
        {
            var result = new NXPotentialVersions();

            // Read  in all lines.
            string versionString;
            string firmwareVersionString = null;
            if (FileSystemUtils.TryReadTextFileInSharedMode(file, out versionString))
            {
                var fwString = new StringBuilder();

                var count = 0;
                // Splitting on both '\r' and '\n' leaves empty strings between CRLF pairs; they
                // never contain the marker, so they are skipped.
                foreach (var line in versionString.Split(Environment.NewLine.ToCharArray()))
                {
                    // Search for line with firmware version description.
                    if (line.Contains(FirmwareVersionString))
                    {
                        // Replace double whitespace to single whitespace for better splitting.
                        var rx = new Regex(@"(\s)\1+");
                        var replacedLine = rx.Replace(line, "$1");
                        var parts = replacedLine.Split(' ');
                        var intNum = 0;
                        // The number must be the third space-separated token. At most four numbers
                        // are taken, in file order, and joined with dots: marker lines holding 5,
                        // 1 and 0 give "5.1.0".
                        if (parts.Length >= 3 && count < 4 && int.TryParse(parts[2], out intNum))
                        {
                            // Add . for version format in between.
                            if (fwString.Length > 0)
                            {
                                fwString.Append(".");
                            }

                            fwString.Append(intNum);
                            count++;
                        }
                    }
                }

                if (fwString.Length > 0)
                {
                    var versionSet = false;
                    firmwareVersionString = fwString.ToString();
                    // Version needs two to four parts, so a file with only one valid marker line
                    // makes this throw. That exception leaves EnumerateAllVersions, and
                    // PotentialVersionsAsync catches it.
                    var fwVersion = new Version(firmwareVersionString);
                    if (fwVersion >= new Version("1.0.0"))
                    {
                        // new naming convention 
                        var initializeSdevExe = GetInitializeSdevExePath(root);

                        // call actual initialize.exe to get available exe version
                        var availableVersion = RunExternalTools(initializeSdevExe, "--display-available-version");
                        if (!string.IsNullOrEmpty(availableVersion))
                        {
                            var availableVersionList =
                                availableVersion.Split(
                                    new[] { '\r', '\n' }, 
                                    StringSplitOptions.RemoveEmptyEntries).ToList();

                            // if the availableVersionList comes back with [500] <version>
                            // then this is the new exe naming convention.
                            // Offical: [500] 5.0.0 
                            // FCI: [500] 5.1.0-1.000-7747 
                            if (availableVersionList.Count > 1)
                            {
                                foreach (var entry in availableVersionList)
                                {
                                    if (entry.StartsWith("[", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        var versionIndex = entry.IndexOf(']') + 1;
                                        if (versionIndex < entry.Length)
                                        {
                                            var exeVersion = entry.Substring(versionIndex).TokenReplacement(" ", "");
                                            if (!string.IsNullOrEmpty(exeVersion))
                                            {
                                                versionSet = true;
                                                result.AddTargetVersion(exeVersion);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // We are using an outdated Windows SDK.  Lets try finding the
                    // outdated format.  64.1.0 instead of 64.1-0
                    if (!versionSet && fwVersion >= new Version("0.8.0"))
                    {
                        var lastDotIndex = firmwareVersionString.LastIndexOf(".");
                        firmwareVersionString = firmwareVersionString.Remove(lastDotIndex, 1).Insert(lastDotIndex, "-");
                    }

                    // Either not new exe convention or outdated Windows SDK.  use the class version.
                    if (!versionSet)
                    {
                        result.AddTargetVersion(firmwareVersionString);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Enumerate all versions of NX firmware and SDK.
        /// </summary>
        /// <param name="root">
        /// The root.
        /// </param>
        /// <returns>
        /// The <see cref="NXPotentialVersions"/>.
        /// </returns>
        public NXPotentialVersions EnumerateAllVersions(string root)
        {
            var path = Path.Combine(root, ResourceDirectoryBase);
            if (FileSystemUtils.DirectoryExists(path))
            {
                // The query is lazy, so the directory listing and sort run only in the else
                // branch. A directory must match both the "*.*.*" pattern and VersionFormatRegex.
                var versions =
                   Directory.EnumerateDirectories(path, "*.*.*").Select(x => Path.GetFileName(x)).Where(
                        dir => Regex.IsMatch(dir, VersionFormatRegex))
                       .OrderBy(x => x, new FirmwareVersionComparer());
                NXPotentialVersions result;
                var firmwareVersion = Path.Combine(path, FirmwareVersionFile);
                // A firmware version file takes precedence. When it exists, the version folders
                // are ignored even if the file yields nothing.
                if (File.Exists(firmwareVersion))
                {
                    // Hardware assets read.
                    result = this.ProcessFirmwareVersionFile(root, firmwareVersion);
                }
                else
                {
                    // Parse through all folders.
                    result = new NXPotentialVersions();
                    foreach (var item in versions)
                    {
                        result.AddTargetVersion(item);
                    }
                }

                // A placeholder entry keeps the list non-empty, so UpdateAsync always has a first
                // target. A missing resource directory returns an empty result without this
                // placeholder.
                if (result.TargetVersions.Count == 0)
                {
                    result.AddTargetVersion("SDK default firmware");
                }

                return result;
            }

            return new NXPotentialVersions();
        }

        /// <summary>
        /// Updates the device firmware to the target version.
        /// </summary>
        /// <param name="version">
        /// Potential version.
        /// </param>
        /// <param name="optimizeForSerializedUpdates">
        /// Update action should be serialized or not.
        /// </param>
        /// <param name="progress">
        /// The progress.
        /// </param>
        /// <param name="completion">
        /// The completion.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public Task UpdateAsync(DevicePotentialVersion version, bool optimizeForSerializedUpdates, NDIHardwareUpdateProgressEventHandler progress, NDIHardwareUpdateCompletedEventHandler completion)
        {
            this._updateCancellation = new CancellationTokenSource();
            // Only one update runs at a time across every plugin instance, because globalSemaphore
            // is static with a count of MAX_CONCURRENT_UPDATES (1). If cancellation comes while
            // the update is still waiting for the semaphore, the action returns normally, so the
            // task ends as completed and completion is never raised.
            this._updateTask = Task.Run((Action)(() =>
                {
                    var hasLockAcquired = false;
                    try
                    {
                        Debug.WriteLine("Starting Switch Update Async...");

                        var firstIteration = true;
                        // The wait is split into Utils.WaitProcExit slices so cancellation is
                        // checked between them. "Waiting in queue..." is reported once, only when
                        // the first wait times out; an update that gets the semaphore at once
                        // reports nothing here.
                        while (!globalSemaphore.WaitOne(Utils.WaitProcExit))
                        {
                            if (_updateCancellation.IsCancellationRequested)
                            {
                                return;
                            }

                            if (firstIteration && progress != null)
                            {
                                firstIteration = false;
                                progress(this, new NDIHardwareUpdateProgressEventArgs(NDIHardwareUpdateProgressEventArgs.InvalidProgressValue, "Waiting in queue..." + Environment.NewLine, this.Device));
                            }
                        }

                        hasLockAcquired = true;
                        Debug.WriteLine("Lock acquired.");

                        var extractedFilesPath = Path.Combine(version.environment.Root, NXPlugin.CyletecSDKRootName);

                        var targetVersionString = string.Empty;
                        if (version.version is NXPotentialVersions)
                        {
                            var nxPotentialVersion = (NXPotentialVersions)version.version;
                            if (nxPotentialVersion.TargetVersions == null || !nxPotentialVersion.TargetVersions.Any())
                            {
                                throw new HardwareException("Invalid list of target version.");
                            }

                            // Only the first target version is applied and any further entries are
                            // ignored. When the list comes from version folders it is sorted
                            // ascending, so the first entry is the lowest version.
                            targetVersionString = nxPotentialVersion.TargetVersions[0].Version;
                        }
                        else if (version != null)
                        {
                            targetVersionString = version.version.ToString();
                        }
                        else
                        {
                            throw new HardwareException("Invalid version type.");
                        }

                        TargetFirmware.Update(extractedFilesPath, this.Device, targetVersionString, _updateCancellation.Token, progress);
                        if (completion != null)
                        {
                            completion(this, new NDIHardwareUpdateCompletedEventArgs(this.Device));
                        }

                        Debug.WriteLine("Completed Switch Update Async.");
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Log(new HardwareException(ex.Message, ex), true);
                        throw;
                    }
                    finally
                    {
                        // Release only after a successful WaitOne; releasing without it would
                        // raise the count above its maximum of 1 and throw.
                        if (hasLockAcquired)
                        {
                            globalSemaphore.Release();
                            Debug.WriteLine("Lock released.");
                        }
                    }
                }), _updateCancellation.Token);
            return this._updateTask;
        }

        /// <summary>
        /// The cancel discover.
        /// </summary>
        /// <param name="search">
        /// The search.
        /// </param>
        public void CancelDiscover(DeviceSelector search)
        {
            if (_discoveryTask == null || _discoveryCancellation == null)
            {
                return;
            }

            if (!_discoveryCancellation.IsCancellationRequested)
            {
                _discoveryCancellation.Cancel();
            }
        }

        /// <summary>
        /// The cancel versions.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        public void CancelVersions(DeviceFound device)
        {
        }

        /// <summary>
        /// The cancel potential versions.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        public void CancelPotentialVersions(DeviceFound device)
        {
        }

        /// <summary>
        /// The cancel update.
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        public void CancelUpdate(DeviceFound device)
        {
            // A cancel for any device other than the one bound through SetDevice is ignored.
            if (this.Device != device)
            {
                return;
            }

            // Nothing is cancelled before the first UpdateAsync call; after that, only the most
            // recent update's token is cancelled.
            if (_updateTask == null || _updateCancellation == null)
            {
                return;
            }

            if (!_updateCancellation.IsCancellationRequested)
            {
                _updateCancellation.Cancel();
            }
        }
        #endregion

        /// <summary>
        /// Gets the columns for this version of NX plugin.
        /// </summary>
        public IEnumerable<DeviceColumn> Columns { get; }
        #endregion
    }
}
