using Cyletec.NDI.Plugins.Utilities;
using Cyletec.NDI.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;

namespace Cyletec.Mugen.WiiUMugenPlugin_Functions
{
    internal class Update_Util
    {
        private CafeUpdateProgressCalculator calc = new CafeUpdateProgressCalculator();
        private NDIHardwareUpdateProgressEventHandler _progressListener;
        private CancellationToken _token;
        private bool cafex_cancelled = false;
        readonly int THREADWAITTIME = 300;
        public DeviceFound device;
        int last_reported_progress = 0;

        #region VARIABLES

        // Timeout is defined here and is constantly refreshed whenever the cafex callback function reads more text.
        //
        // The timeout duration defined below exists because all required games upload usually takes up to 4 minutes when connected
        // to the debug network so if no more messages are received from cafex in this many seconds, then it might still be running
        // but is probably in a hung state and timeout is set to give a notification to the user. Occassionally, cafex will complete
        // just in time to avoid timing out, which is a perfectly valid case for longer running cafex sessions. Cafex will not be killed
        // off in this case forcefully. The 'recover' case particularly can take a long time and will legitimately run that long.
        int _timeout;

        readonly int CAFEX_TIMEOUT_WARNING = 240;
        readonly int CAFEX_TIMEOUT_ABORT = 60;
        private WiiUMugenPlugin.GlobalConfigurationSettings _globalSettings = null;

        /// <summary>
        /// A list of phrases that if output from a dev kit are considered to be failures
        /// Since this is dev kit dependant, this list is mutable through GlobalConfigurationSettings
        /// </summary>
        string[] cafex_failure_messages = new string[] {
            "Failed",
            "Address:      Back Chain    LR Save",
            "MCP: PPC Boot FAIL.",
            "BOOT1_FAIL",
            "MCP: failure in PM",
            "MCP: service failed to start",
            "MCP: failure in PM",
            "SATA device stalled!",
            "cafex run failed",
            "FSEmul: ERROR: ",
            "cafex recover: monitor failed",
            "cafex setbootmode: FAIL"
        };

        #endregion VARIABLES

        #region PROPERTIES

        public int timeout
        {
            get
            {
                return _timeout;
            }

            set
            {
                // Zero is an admissible value here (which means no timeout)
                _timeout = value >= 0 ? value : CAFEX_TIMEOUT_WARNING;
            }
        }

        UpdateConfiguration _configuration;

        #endregion PROPERTIES

        #region INTERNAL_ENUMS_AND_CLASSES

        /// <summary>
        /// Results of a cafex run. Negative values are bit-tested on the callback's return value,
        /// so a callback returns either progress (0..100) or one of these codes.
        /// </summary>
        internal enum CAFEX_RC : int
        {
            SUCCEEDED = 0,
            FAILED = -1,
            TIMEDOUT = -2,
            EXIT = -4,
            CANCEL = -8,
            ABORT = -16,
            DETACH = -32,
            BARISTA = -64,
            EXCEPTION = -128,
            INPROGRESS = -255,
        }

        private enum recover_states { ON, DEFAULT_TID, RECOVERY, BOOTLOADER, NAND };

        internal static string CAFEX_RC_str(CAFEX_RC rc)
        {
            string name = rc.GetType().Name;
            return rc.GetType().Name + "_" + rc.ToString();
        }

        // Any configuration that requires cafe-root will have it configured here
        // This is potentially a tricky operation due to nesting directories
        // and where we also reserve the right to customize the cafex version
        // being used.
        private const int _CAFE_ROOT_MAX_DEPTH = 10;
        private string _CAFE_ROOT;
        internal string CAFE_ROOT
        {
            get
            {
                // The cached root is reused only while cafex.exe is still present under it.
                // Otherwise it is searched for again from the device's selector root, when that
                // root is set.
                if (string.IsNullOrEmpty(_CAFE_ROOT) || !File.Exists(Path.Combine(_CAFE_ROOT, "system", "bin", "tool", "cafex.exe")))
                {
                    if (device != null && device.selector != null && device.selector.root != null)
                    {
                        _CAFE_ROOT = Find_CAFE_ROOT(device.selector.root);
                    }
                }

                // It should be deterministic to do a path recursion every time, but that's too slow
                // so instead we store the cache here
                return _CAFE_ROOT;
            }
            set
            {
                _CAFE_ROOT = value;
            }
        }

        internal static string Find_CAFE_ROOT(string envroot)
        {
            string cafe_root = _CAFE_ROOT_recurse(new DirectoryInfo(envroot), _CAFE_ROOT_MAX_DEPTH);
            if (cafe_root == null)
            {
                Logger.Instance.Log("Could not find CAFE SDK root underneath " + envroot, ErrorLevel.Error);
            }
            return cafe_root;
        }

        /// <summary>
        /// Depth-first search that returns the first directory whose "system" child contains
        /// bin\tool\cafex.exe. At most 10 levels are searched, and GetDirectories exceptions
        /// propagate to the caller.
        /// </summary>
        private static string _CAFE_ROOT_recurse(DirectoryInfo dir, int depth)
        {
            if (dir == null || depth <= 0) return null;         // sanity checking
            var dirs = dir.GetDirectories();

            // Look through all the child directories first and see if our dir matches
            foreach (var arm in dirs)
            {
                if (arm.Name.ToLower() == "system" && File.Exists(Path.Combine(arm.FullName, "bin", "tool", "cafex.exe")))
                {
                    return dir.FullName; // we found it! Clues to the system dir in the root but the root dir is what we're looking for.
                }
            }

            // recurse through the child dirs then
            string foundit = null;
            foreach (var child in dirs)
            {
                foundit = _CAFE_ROOT_recurse(child, depth - 1);
                if (foundit != null) break;
            }
            return foundit;
        }

        #endregion

        #region CONSTRUCTORS

        public Update_Util(UpdateConfiguration configuration)
        {
            _progressListener = configuration.ProgressHandler;
            _token = configuration.CancellationToken;
            device = configuration.Device;
            _globalSettings = configuration.GlobalSettings;
            timeout = CAFEX_TIMEOUT_WARNING;
            _configuration = configuration;
        }

        #endregion CONSTRUCTORS

        #region INTERNAL_METHODS

        /// <summary>
        /// Searches for the bridge tools by the presence of FSEmul.exe. It checks the process
        /// variable, then the machine variable, then the default install folder. Returns null if
        /// none is found or on any exception.
        /// </summary>
        internal static string mion_bridge_tools()
        {
            try
            {
                string bridge_tools_dir = null;
                bridge_tools_dir = Environment.GetEnvironmentVariable("MION_BRIDGE_TOOLS", EnvironmentVariableTarget.Process);
                if (string.IsNullOrEmpty(bridge_tools_dir) || !File.Exists(Path.Combine(bridge_tools_dir, "FSEmul.exe")))
                {
                    bridge_tools_dir = Environment.GetEnvironmentVariable("MION_BRIDGE_TOOLS", EnvironmentVariableTarget.Machine);
                    if (string.IsNullOrEmpty(bridge_tools_dir) || !File.Exists(Path.Combine(bridge_tools_dir, "FSEmul.exe")))
                    {
                        bridge_tools_dir = Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramFiles%"), "Cyletec", "HostBridge");
                        if (string.IsNullOrEmpty(bridge_tools_dir) || !File.Exists(Path.Combine(bridge_tools_dir, "FSEmul.exe")))
                        {
                            Logger.Instance.Log("Did not find HostBridge package with cafex!", ErrorLevel.Error);
                            return null;
                        }
                    }
                }
                return bridge_tools_dir;
            }
            catch
            {
                return null;
            }
        }
        #endregion INTERNAL_METHODS

        #region PUBLIC_METHODS

        public MugenUpdateProcess StartProcess(string filename, string arguments, DataReceivedEventHandler stdout, DataReceivedEventHandler stderr, IDictionary<string, string> environmentVariables = null)
        {
            try
            {
                return new MugenUpdateProcess(filename, arguments, stdout, stderr, _configuration, environmentVariables);
            }
            catch (FileNotFoundException)
            {
                ReportUpdateProgress(100, string.Format(Localization.WiiUPlugin_NoCafeXexe, filename, Localization.WiiUPlugin_Aborted));
                throw;
            }
            catch (Win32Exception e)
            {
                // likely no cafe.exe
                ReportUpdateProgress(100, string.Format(Localization.WiiUPlugin_CantStartCafeX, filename, Localization.WiiUPlugin_Aborted, Environment.NewLine, e));
                throw;
            }
            catch (Exception e)
            {
                // how can this happen?
                ReportUpdateProgress(100, Localization.WiiUPlugin_CafeXException);
                ReportUpdateProgress(100, filename + " " + arguments);
                ReportUpdateProgress(100, e.Message);
                throw;
            }
        }

        public MugenUpdateProcess StartProcess(string filename, string arguments, DataReceivedEventHandler callback = null, IDictionary<string, string> environmentVariables = null)
        {
            return StartProcess(filename, arguments, callback, null, environmentVariables);
        }

        class CafeXObject
        {
            /// <summary>
            /// This starts as INPROGRESS (-255). It is volatile because the output threads, the
            /// timer and the polling loop all read and write it.
            /// </summary>
            public volatile int result = -255;
            public volatile uint count = 0;
            public Timer timer;
        }

        void hung_timer_expired(object obj)
        {
            CafeXObject cafexobj = (CafeXObject)obj;
            // Runs on a timer thread. Each tick counts one more second without output, and
            // cafex_output resets the count to zero.
            cafexobj.count++;
        }

        public void CancelCafeX()
        {
            cafex_cancelled = true;
        }

        public int CallCafeX(string command, Func<DataReceivedEventArgs, int> callback = null, IDictionary<string, string> environmentVariables = null)
        {
            cafex_cancelled = false;
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            // The kit must answer a ping before cafex is started. An unreachable address fails
            // fast instead of waiting for the hung timer.
            Ping pinger = new Ping();
            PingReply pingreply = pinger.Send(_configuration.WiiU.ipaddr);
            if (pingreply.Status != IPStatus.Success)
            {
                throw new MugenException(
                    string.Format(Localization.WiiUPlugin_UnreachableIPAddress, _configuration.WiiU.ipaddr_s));
            }

            string cafexbin = GetBestCafeXBinaryFullPath(_configuration);
            CafeXObject cafexobj = new CafeXObject();
            Timer hung_timer = new Timer(hung_timer_expired, cafexobj, Timeout.Infinite, Timeout.Infinite);
            cafexobj.timer = hung_timer;

            var up = StartProcess(cafexbin, command,
                                  (o, e) => cafex_output(e, cafexobj, callback), null,
                                  environmentVariables);
            if (up == null) throw new MugenException("");

            try
            {
                // The timer first fires after timeout seconds of silence and then every second.
                // From that point count grows by one per second, so the warning shows timeout +
                // count as the seconds without output.
                if (timeout > 0) hung_timer.Change(timeout * 1000, 1000);
                else hung_timer.Change(Timeout.Infinite, Timeout.Infinite);

                while (true)
                {
                    if (cafexobj.count > 0)
                    {
                        // Report on timeout warnings...
                        ReportUpdateProgress(string.Format(Localization.WiiUPlugin_Warning + Localization.WiiUPlugin_NoResponse,
                                                           timeout + cafexobj.count));
                    }

                    // Once count passes CAFEX_TIMEOUT_ABORT, that is 240 + 60 = 300 seconds of
                    // silence by default, the call returns TIMEDOUT. It only does so when a
                    // progress listener is set, and the cafex process is not killed here.
                    if (cafexobj.count > CAFEX_TIMEOUT_ABORT)
                    {
                        // Checks for an abort on cafex via a timeout
                        ReportUpdateProgress(string.Format(Localization.WiiUPlugin_NoResponse + " -- " + Localization.WiiUPlugin_Aborted,
                                                           timeout + cafexobj.count));
                        if (cafexobj.result == (int)CAFEX_RC.INPROGRESS) cafexobj.result = (int)CAFEX_RC.TIMEDOUT;
                        if (_progressListener != null)
                        {
                            try
                            {
                                return (int)CAFEX_RC.TIMEDOUT;
                            }
                            catch (NullReferenceException) { }
                        }
                    }

                    // Exit is detected by polling as well as through the output handler. This way
                    // a run whose final null event never arrived still leaves INPROGRESS.
                    if (up == null || up.process.HasExited)
                    {
                        cafex_output(null, cafexobj, callback);  // if here, presumably callback function wasn't called but we might be waiting on effective cleanup
                    }

                    if (_token.IsCancellationRequested
                    || cafex_cancelled)
                    {
                        // A "stop" command is not killed on cancellation, so a stop that is
                        // already running can finish.
                        if (command != "stop")
                        {
                            ReportUpdateProgress(99, Localization.WiiUPlugin_DeviceUpdateAborted);
                            try
                            {
                                up.cancelled = true;
                                up.process.Kill();
                                if (cafexobj.result == (int)CAFEX_RC.INPROGRESS) cafexobj.result = (int)CAFEX_RC.CANCEL;
                                cafex_output(null, cafexobj, callback);
                            }
                            catch (Win32Exception) // maybe already finished
                            { }
                            catch (InvalidOperationException) // maybe already finished
                            { }

                            // This throws OperationCanceledException only when the token was
                            // cancelled. A cancel through CancelCafeX instead leaves the loop
                            // normally with the CANCEL result.
                            _token.ThrowIfCancellationRequested();
                        }
                    }

                    if (cafexobj.result != (int)CAFEX_RC.INPROGRESS) break;
                    Thread.Sleep(THREADWAITTIME);

                }

                // After the loop has ended, the process is waited on, and killed if needed, so
                // that no cafex stays running after the call returns.
                while (!up.process.WaitForExit(100))
                {
                    if (!up.process.HasExited)
                    {
                        up.process.Kill();
                    }
                }

            }
            finally
            {
                // The timer is disposed with a wait handle so that no hung_timer_expired callback
                // is still running once the return code is reported.
                System.Threading.AutoResetEvent autoevent = new System.Threading.AutoResetEvent(false);
                hung_timer.Dispose(autoevent);
                autoevent.WaitOne();

                ReportUpdateProgress(string.Format(Localization.WiiUPlugin_CafeXReturnCode, CAFEX_RC_str((CAFEX_RC)cafexobj.result)));
            }

            return cafexobj.result;
        }

        public static IDictionary<string, string> GetSessionEnvironmentVariables(UpdateConfiguration config)
        {
            Dictionary<string, string> env = new Dictionary<string, string>();

            if (config.Device == null || string.IsNullOrEmpty(config.Root))
            {
                return env;
            }

            // Session values (these mandatory)
            IDictionary<string, string> sessions
                = SessionManagerUtil.GetSessionValues(config, new string[] { "NAME", "DEBUG_OUT", "DEBUG_CONTROL", "HIO_OUT", "LAUNCH_CTRL", "NET_MANAGE", "PCFS_SATA" });
            // These keys are expected to be present in the session values. A key that is missing
            // throws KeyNotFoundException.
            env["SESSION_NAME"] = sessions["NAME"];
            env["SESSION_DEBUG_OUT_PORT"] = sessions["DEBUG_OUT"];
            env["SESSION_DEBUG_CONTROL_PORT"] = sessions["DEBUG_CONTROL"];
            env["SESSION_HIO_OUT_PORT"] = sessions["HIO_OUT"];
            env["SESSION_LAUNCH_CTRL_PORT"] = sessions["LAUNCH_CTRL"];
            env["SESSION_NET_MANAGE_PORT"] = sessions["NET_MANAGE"];
            env["SESSION_PCFS_SATA_PORT"] = sessions["PCFS_SATA"];
            env["SESSION_PATH_PREFIX"] = sessions["NAME"] + "_";

            // CAFE directories?
            string cafe_root = Find_CAFE_ROOT(config.Root);
            // Session data folders are prefixed with the session name. For example, session "A"
            // gives <root>\A_data\save.
            env["CAFE_DATA_DIR"] = Path.Combine(cafe_root, env["SESSION_PATH_PREFIX"] + "data");
            env["CAFE_CONTENT_DIR"] = Path.Combine(env["CAFE_DATA_DIR"], "disc", "content");
            env["CAFE_META_DIR"] = Path.Combine(env["CAFE_DATA_DIR"], "disc", "meta");
            env["CAFE_SAVE_DIR"] = Path.Combine(env["CAFE_DATA_DIR"], "save");
            env["CAFE_SLC_DIR"] = Path.Combine(env["CAFE_DATA_DIR"], "slc");
            env["CAFE_MLC_DIR"] = Path.Combine(env["CAFE_DATA_DIR"], "mlc");
            env["CAFE_DATA_TMP"] = Path.Combine(env["CAFE_DATA_DIR"], "tmp");
            return env;
        }

        public static IDictionary<string, string> GetCafeEnvironmentVariables(UpdateConfiguration config)
        {
            Dictionary<string, string> env = new Dictionary<string, string>();

            if (config.Device == null || string.IsNullOrEmpty(config.Root))
            {
                return env;
            }

            // WiiU Devices have a boot mode
            string boot_mode = null;
            // env is always empty at this point, so the boot mode always comes from the device
            // configuration.
            if (env.ContainsKey("CAFE_BOOT_MODE")) boot_mode = env["CAFE_BOOT_MODE"];
            if (boot_mode == null || boot_mode.ToUpper() != "NAND" && boot_mode.ToUpper() != "PCFS")
            {
                boot_mode = config.WiiU.bootmode_s;
            }
            env["CAFE_BOOT_MODE"] = boot_mode.ToUpper();

            // Single Devkit things
            if (!config.SingleDevKit) env["SESSION_MANAGER"] = "1";

            // Overwriting env vars...
            env["USE_CAFEX"] = "1";
            env["USE_PCFS_OVER_SATA"] = "1";

            // CAFE directories?
            string cafe_root = Find_CAFE_ROOT(config.Root);

            env["CAFE_ROOT"] = cafe_root;
            env["CAFE_TEMP"] = Path.Combine(cafe_root, "temp");
            env["CAFE_DATA_DIR"] = Path.Combine(cafe_root, "data");
            env["CAFE_CONTENT_DIR"] = Path.Combine(cafe_root, "data", "disc", "content");
            env["CAFE_SAVE_DIR"] = Path.Combine(cafe_root, "data", "save");
            env["CAFE_SLC_DIR"] = Path.Combine(cafe_root, "data", "slc");
            env["CAFE_MLC_DIR"] = Path.Combine(cafe_root, "data", "mlc");
            env["CAFE_META_DIR"] = Path.Combine(cafe_root, "data", "disc", "meta");

            //used in cafe.exe, enables auto accepting dialog boxes in bridge
            env["BRIDGE_CURRENT_NAME"] = config.WiiU.Name;
            env["BRIDGE_CURRENT_IP_ADDRESS"] = config.WiiU.ipaddr_s;

            string potSdkCafeVer = PotentialVersions.FindSDKVersion(config.Root);
            if (!string.IsNullOrEmpty(potSdkCafeVer))
            {
                env["SDK_VER"] = potSdkCafeVer;
            }

            var toolsdir = Path.Combine(cafe_root, "system", "bin", "tool");
            var cafexbinfile = GetBestCafeXBinaryFullPath(config);
            var cafexdir = Path.GetDirectoryName(cafexbinfile);
            // When the chosen cafex lies outside the SDK tools folder, its folder is placed first
            // on PATH, so that it wins over the SDK copy.
            if (!toolsdir.Equals(cafexdir))
            {
                env["PATH"] = cafexdir + Path.PathSeparator + toolsdir + Path.PathSeparator + Environment.ExpandEnvironmentVariables("%PATH%");
            }
            else
            {
                env["PATH"] = toolsdir + Path.PathSeparator + Environment.ExpandEnvironmentVariables("%PATH%");
            }
            return env;
        }

        // ***WARNING*** Only use this routine as a last resort! There is no assurance that the cafe that you will
        // be using to do anything productive has anything to do with the others!
        public static string GetBestCafeXBinaryFullPath(UpdateConfiguration config)
        {
            string cafe_root = Find_CAFE_ROOT(config.Root); // sets up the object cache
            var versioncafex = Path.Combine(new string[] { cafe_root, "system", "bin", "tool", "cafex.exe" });
            // if GlobalSettings isn't connected, just forget about anything else and provide the cafex.exe
            // where cafe root is
            if (config.GlobalSettings == null || string.IsNullOrEmpty(config.GlobalSettings.DefaultCafeXLocation) || string.IsNullOrEmpty(config.GlobalSettings.DefaultCafeXVersion))
            {
                return versioncafex;
            }
            // The version comparison needs the SDK copy to exist. It throws only when global
            // settings name an alternative.
            if (!File.Exists(versioncafex)) throw new FileNotFoundException(versioncafex);

            // FileVersions are so weird
            FileVersionInfo finfo = FileVersionInfo.GetVersionInfo(versioncafex);
            Version desired_version = null;
            Version observed_version = null;

            // bummer, global settings fileversion wasn't right!
            if (!Version.TryParse(config.GlobalSettings.DefaultCafeXVersion, out desired_version))
            {
                return versioncafex; // hopefully it's there?
            }

            // bummer, i need the version data
            if (!Version.TryParse(finfo.FileVersion, out observed_version))
            {
                return config.GlobalSettings.DefaultCafeXLocation;
            }

            // more recent is better
            return (observed_version > desired_version) ? versioncafex : config.GlobalSettings.DefaultCafeXLocation;
        }

        public static string GetBestImageUploaderBinaryFullPath(UpdateConfiguration config)
        {
            string mion_bridge_tools_dir = Update_Util.mion_bridge_tools();
            // config.GlobalSettings used to go here, but no - the GLOBAL settings can == the user pref settings, it's not a choice of equal peers
            if (mion_bridge_tools_dir == null
            && config.GlobalSettings != null
            && !string.IsNullOrEmpty(config.GlobalSettings.DefaultImageUploaderLocation)
            && File.Exists(config.GlobalSettings.DefaultImageUploaderLocation))
            {
                return config.GlobalSettings.DefaultImageUploaderLocation;
            }
            if (string.IsNullOrEmpty(mion_bridge_tools_dir))
            {
                throw new HardwareException(Localization.WiiUPlugin_UnableToFindHBTools);
            }
            string versioncafex = Path.Combine(mion_bridge_tools_dir, "ImageUploader.exe");
            // if GlobalSettings isn't connected, just forget about anything else and provide the ImageUploader.exe
            // from the bridge tools
            if (config.GlobalSettings == null || string.IsNullOrEmpty(config.GlobalSettings.DefaultImageUploaderLocation) || string.IsNullOrEmpty(config.GlobalSettings.DefaultImageUploaderVersion))
            {
                return versioncafex;
            }
            if (!File.Exists(versioncafex)) throw new HardwareException(Localization.WiiUPlugin_UnableToFindHBTools);

            // FileVersions are so weird
            FileVersionInfo finfo = FileVersionInfo.GetVersionInfo(versioncafex);
            Version desired_version = null;
            Version observed_version = null;

            // bummer, global settings fileversion wasn't right!
            if (!Version.TryParse(config.GlobalSettings.DefaultImageUploaderVersion, out desired_version))
            {
                return versioncafex; // hopefully it's there?
            }

            // bummer, i need the version data
            if (!Version.TryParse(finfo.FileVersion, out observed_version))
            {
                return config.GlobalSettings.DefaultImageUploaderLocation;
            }

            // more recent is better
            return (observed_version > desired_version) ? versioncafex : config.GlobalSettings.DefaultImageUploaderLocation;
        }

        #endregion PUBLIC_METHODS

        #region PRIVATE_METHODS

        private void cafex_output(DataReceivedEventArgs args, CafeXObject cafexobj, Func<DataReceivedEventArgs, int> callback)
        {
            //////////////////////////////////////////////////////////////////////
            // The following are possible things that can happen here
            // 1. args = null and args.Data = null
            //   -> cafex process has exited, since we set both stdout and stderr
            //      this should only happen once
            // 2. args only and not args.Data
            //   -> presumably cafex process is just flushing its output
            // 3. args and args.Data
            //   -> informative printout must be output

            if (args == null || args.Data == null)
            {
                if (cafexobj.result == (int)CAFEX_RC.INPROGRESS) cafexobj.result = (int)CAFEX_RC.SUCCEEDED;
                return;
            }

            // Any output resets the hung counter and re-arms the timer. The timer only counts
            // while cafex stays silent.
            cafexobj.count = 0;
            if (cafexobj.timer != null)
            {
                try
                {
                    if (timeout > 0) cafexobj.timer.Change(timeout * 1000, 1000);
                    else cafexobj.timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                catch (ObjectDisposedException)
                {
                    cafexobj.result = (int)CAFEX_RC.CANCEL;
                    return;
                }
            }

            int progress = 0;
            if (callback != null)
            {
                try
                {
                    progress = callback(args);
                }
                catch (Exception e)
                {
                    ReportUpdateProgress(100, e.Message);
                    Logger.Instance.Log(e.ToString(), ErrorLevel.Error);
                    // The callback failure is reported and logged, and this handler returns early.
                    // The result becomes EXCEPTION, so the polling loop stops waiting.
                    progress = (int)CAFEX_RC.EXCEPTION;
                    if (cafexobj.result == (int)CAFEX_RC.INPROGRESS) cafexobj.result = progress;
                    return;
                }

                // Check for the latest methods on completion:
                if ((progress & (int)CAFEX_RC.EXIT) == (int)CAFEX_RC.EXIT)
                {
                    cafexobj.result = progress;
                    return;
                }

                // Check to see if abort signal has been set
                if ((progress & (int)CAFEX_RC.ABORT) == (int)CAFEX_RC.ABORT)
                {
                    cafexobj.result = progress;
                    throw new MugenException(Localization.WiiUPlugin_CafeXAborted);
                }

                // Check to see if cancel signal has been raised or whether the cancel progress events has been raised
                if (_token.IsCancellationRequested || ((progress & (int)CAFEX_RC.CANCEL) == (int)CAFEX_RC.CANCEL))
                {
                    cafexobj.result = progress;
                    return;
                }

                // check to see if plugin needs EXIT_CAFE_BARISTA
                if ((progress & (int)CAFEX_RC.BARISTA) == (int)CAFEX_RC.BARISTA)
                {
                    ReportUpdateProgress(100, Localization.WiiUPlugin_CantUpdateWiiUMenuMode);
                    cafexobj.result = progress;
                    return;
                }
            }

            // Now, update with whatever came to us this round
            ReportUpdateProgress(progress, args.Data);

            // The failure phrases are checked after the progress report, so a failing line is
            // still shown to the user before the run is marked FAILED.
            foreach (string s in cafex_failure_messages)
            {
                if (args.Data.Contains(s))
                {
                    ReportUpdateProgress(100, Localization.WiiUPlugin_CafeXError + args.Data);
                    cafexobj.result = (int)CAFEX_RC.FAILED;
                    return;
                }
            }
        }

        public void ReportUpdateProgress(string message)
        {
            ReportUpdateProgress(last_reported_progress, message);
        }

        public void ReportUpdateProgress(int progress, string message)
        {
            NDIHardwareUpdateProgressEventHandler listener = _progressListener;
            // A null message is logged and reported as empty. The progress value is remembered for
            // the message-only overload.
            if (message == null) message = string.Empty;
            Logger.Instance.Log(message, ErrorLevel.Debug, false);
            last_reported_progress = progress;
            if (listener == null)
                return;
            try
            {
                if (device == null)
                {
                    throw new ArgumentNullException("device");
                }
                if (listener != null)
                {
                    listener(this, new NDIHardwareUpdateProgressEventArgs(progress, message, device));
                }
            }
            catch (InvalidOperationException)
            {
                // this however can happen, if all the WPF stuff hasn't loaded yet
            }
        }

        /// <summary>
        /// Drives recovery through a state machine. While cafex "on" prints boot messages,
        /// devkitmsg is sent the next step: recover, update, reflash, then default_tid. The
        /// sequence ends on "Setting coldboot title id".
        /// </summary>
        public int recover(string root, bool singleDevKit)
        {
            ReportUpdateProgress(0, Localization.WiiUPlugin_Recovering);
            int result;

            // Prepare to issue the messages (with parameters) to use devkitmsg to get the device
            // into the BootLoader mode
            string mion_bridge_tools_dir = mion_bridge_tools();
            if (mion_bridge_tools_dir == null)
                throw new HardwareException(Localization.WiiUPlugin_UnableToFindHBTools);
            string devkitmsg = Path.Combine(mion_bridge_tools_dir, "devkitmsg.exe");
            if (!File.Exists(devkitmsg))
                throw new HardwareException(Localization.WiiUPlugin_UnableToFindHBTools);
            int lpCtrlPort = SessionManagerUtil.GetLaunchControlPort(_configuration);
            if (lpCtrlPort == 0) throw new Exception("could not determine launch control port.");

            Dictionary<string, string> env = new Dictionary<string, string>();
            env["_CCRSYSCFG1"] = "0x40000000";
            env["BOOTRUN_USE_RECOVERY_IMAGE"] = "1";
            env["CAFE_BOOT_MODE"] = "PCFS";
            // Now use the state machine model to send all the devkitmsg messages to get the device into Bootloader mode, prior to
            // actually beginning the quick update with cafex.

            int current_progress = 0;

            recover_states state = recover_states.ON;
            result = CallCafeX(
                "on -e nomodecheck",
                a =>
                {
                    // Output ending before the sequence has completed is reported as 50.
                    if (a.Data == null) return 50;  // problem, recover failed

                    string parms = null;
                    if (a.Data.Contains("WUD_BCMFWCheck"))
                    {
                        // At this stage a default TID isn't set which causes some menu layouts to be transparent and unusable, so set a reasonable default
                        // and proceed to 'recover'. 'recover' is needed to actually finish what 'on' starts. And on actually does a lot of what update_pre
                        // does.
                        if (state == recover_states.ON)
                        {
                            state = recover_states.RECOVERY;
                            parms = "recover";
                        }
                        else if (state == recover_states.RECOVERY)
                        {
                            state = recover_states.BOOTLOADER;
                            parms = @"""update /vol/storage_hfiomlc01/sys/update/pcfs""";
                        }
                    }
                    else if (a.Data.Contains("command recover not supported"))
                    {
                        state = recover_states.BOOTLOADER;
                        parms = @"""update /vol/storage_hfiomlc01/sys/update/pcfs""";
                    }
                    else if (a.Data.Contains("Update Done, err 0"))
                    {
                        if (state == recover_states.BOOTLOADER)
                        {
                            state = recover_states.NAND;
                            parms = @"""reflash /vol/storage_hfiomlc01/sys/update/nand""";
                        }
                    }
                    else if (a.Data.Contains("System update was successful"))
                    {
                        if (state == recover_states.NAND)
                        {
                            state = recover_states.DEFAULT_TID;
                            parms = @"""default_tid 0x000500101f700500""";
                        }
                    }
                    else if (a.Data.Contains("Setting coldboot title id"))
                    {
                        return (int)CAFEX_RC.EXIT;
                    }

                    if (parms != null)
                    {
                        // one of the bootsequence messages passed by, send another message
                        var up = StartProcess(
                            devkitmsg,
                            parms + " -v -p " + lpCtrlPort.ToString(),
                            (s, e) =>
                            {
                                if(e != null) ReportUpdateProgress(current_progress, e.Data);
                            }, env);
                        // Any devkitmsg failure aborts the recovery by throwing out of the output
                        // callback.
                        if (up.GetExitCode() != 0)
                        {
                            throw new HardwareException(Localization.WiiUPlugin_DevkitmsgUnresponsive);
                        }
                    }

                    // Recovery progress is confined to 0..50 of the overall bar.
                    current_progress = calc.CalculateProgress(a.Data, current_progress, 0, 50);
                    return current_progress;
                }, env);
            // The EXIT code from the final step means success.
            if (result == (int)CAFEX_RC.EXIT)
            {
                return 0;
            }
            // Output that ended before the coldboot title step did not complete the sequence.
            if (result == (int)CAFEX_RC.SUCCEEDED)
            {
                return (int)CAFEX_RC.FAILED;
            }
            return result;
        }

        internal void SetMionPs(string root, WiiUDevice device = null)
        {
            if (device == null)
            {
                device = this.device.Device as WiiUDevice;
            }
            if (device == null || device.sdkver == null || device.ipaddr == null) return;
            var sdkver_piece = device.sdkver;
            // The first three characters of the SDK version are each sent as a separate mionps
            // value.
            if (sdkver_piece.Length < 3) return;

            int exitcode = 0;
            string pipe_stderr = string.Empty;
            DataReceivedEventHandler piping_stderr = (o, a) => { if (a != null && a.Data != null) pipe_stderr += a.Data + Environment.NewLine; };
            try
            {
                var cafe_root = Find_CAFE_ROOT(root);
                var mionps_bin = Path.Combine(cafe_root, "system", "bin", "tool", "mionps.exe");
                string common_args = "-t 700 " + device.ipaddr_s + " {0} -s {1}";
                // NAND maps to mode 1, and every other boot mode maps to 2.
                int bootmode = device.bootmode_s == "NAND" ? 1 : 2;
                // Exit codes are summed, so any non-zero result logs the collected stderr. Codes
                // of opposite sign could cancel each other out.
                exitcode += StartProcess(mionps_bin, string.Format(common_args, 2, bootmode), null, piping_stderr).GetExitCode();
                exitcode += StartProcess(mionps_bin, string.Format(common_args, 3, sdkver_piece[0]), null, piping_stderr).GetExitCode();
                exitcode += StartProcess(mionps_bin, string.Format(common_args, 4, sdkver_piece[1]), null, piping_stderr).GetExitCode();
                exitcode += StartProcess(mionps_bin, string.Format(common_args, 5, sdkver_piece[2]), null, piping_stderr).GetExitCode();
            }
            catch (Exception e)
            {
                Logger.Instance.Log("SetMionPS: " + e.Message, ErrorLevel.Error);
                return;
            }
            if (exitcode != 0)
            {
                Logger.Instance.Log(pipe_stderr, ErrorLevel.Error);
            }
            return;
        }

        #endregion PRIVATE_METHODS
    }

    // Maps cafex output messages to an update progress value
    public class CafeUpdateProgressCalculator
    {
        public CafeUpdateProgressCalculator()
        { }
        /// <summary>
        /// Calculates the current progress of quick/full update based on  messages output by cafex
        /// </summary>
        /// <param name="msg">Message form cafex</param>
        /// <param name="start">progress the operation starts at (defaults to 0)</param>
        /// <param name="final">progress at which the operation completes (defaults to 100)</param>
        /// <param name="current">current progress (start progress should be 0)</param>
        /// <returns>A progress number for a full update from 0 .. 100 percent - or if a custom final/start is passed - something less that that range (which is translated to it's 0..100 internal equivalent)</returns>
        public int CalculateProgress(string msg, int current, int start = 0, int final = 100)
        {
            // final must not be below start. When final equals start, hundredscale is zero and the
            // division yields NaN or infinity.
            if (final < start) throw new ArgumentException(string.Format(Localization.WiiUPlugin_CafeUpdateArgPrecedence, start, final));
            if (current < start) current = start;       // just for sanity's sake we'll keep current between start and final
            if (current > final) current = final;       // and between final and start

            // potentially, curr can have ranges that aren't 100 long
            double relativecurr = final - start;
            double hundredscale = relativecurr / 100;
            double curr = (current - start) / hundredscale;

            if (curr < 5 && msg.StartsWith(@"BOOT1: ")) curr = 5;
            if (curr < 8 && msg.StartsWith(@"00:00:00")) curr = 8;
            if (curr < 12 && msg.Contains(@"MCP: Titles scanned ")) curr = 12;
            if (curr < 15 && msg.Contains(@"""WUD_BCMFWCheck"" found")) curr = 15;
            // Unlike the other milestones this line has no guard, so it can move progress
            // backwards to 20 when the message repeats.
            if (msg.Contains(@"MCP: Update 1st stage")) curr = 20;
            // Each ramdisk discard adds 2, and the guard stops at 77, so repeated messages can
            // lift progress to at most 78.
            if (curr < 77 && msg.Contains(@"MCP: discarding ramdisk")) curr += 2;
            if (curr < 80 && msg.Contains(@"MCP: Update 2nd stage")) curr = 80;
            if (curr < 95 && msg.Contains(@"update was successful")) curr = 95;
            if (curr < 95 && msg == "exit") curr = 95;
            if (curr < 100 && msg.StartsWith(@"cafex setbootmode: PASS")) curr = 100;
            // Clamps the value, since the additive step above could otherwise push progress past
            // 100.
            if (curr > 100) curr = 100;
            // Scales the 0..100 internal value back into the caller's range and shifts it by
            // start. Example: start 0, final 50, curr 80 gives 80 * 0.5 = 40.
            return (int)(Math.Round(curr * hundredscale, MidpointRounding.AwayFromZero) + start); // bringing curr up
        }
    }
}
