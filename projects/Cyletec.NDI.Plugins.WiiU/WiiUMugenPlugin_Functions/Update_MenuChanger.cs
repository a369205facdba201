/*
 * Runs the device-side steps of a menu change from a disc image. The steps reset and prepare the
 * device through CafeX calls on the shared Update_Util helper, read which HDD banks are occupied,
 * and upload an image to a bank with the imageuploader tool. They then boot that bank to find and
 * launch the update, set the region, pair the controller, and clean up. find_update returns the
 * path that do_update embeds in its update_launch command. Most steps follow one pattern: check
 * the cancelled flag and token, report progress 0, run a tool while a callback turns each output
 * line into a progress value or the CAFEX_RC.EXIT code, then compare the return code and wrap any
 * failure in HardwareException or MugenException. Several steps wait for "PCFS: Ping complete."
 * and then run devkitmsg to soft-launch a title before the line they are waiting for can appear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Threading;
using MugenTypes;

namespace Cyletec.Mugen.WiiUMugenPlugin_Functions
{
    /// <summary>
    /// Holds the tool paths, the shared helper and the cancellation state for one update run; each
    /// public step method is a separate stage the caller invokes in turn.
    /// </summary>
    class Update_MenuChanger
    {
        /// <summary>
        /// Created only when the config supplies both a Device and a ProgressHandler. Abort checks
        /// it for null, but the step methods use it directly, so they need a config with both.
        /// </summary>
        public Update_Util utils;
        /// <summary>
        /// Full path to devkitmsg.exe under the bridge tools folder; the constructor checks that it
        /// exists.
        /// </summary>
        private string devkitmsg;
        /// <summary>
        /// Full path to the image uploader binary chosen by Update_Util for this config; used for
        /// bank listing, upload and delete.
        /// </summary>
        private string imageuploader;

        /// <summary>
        /// Set by Abort and checked at the start of every step. A step that is already running is
        /// stopped through utils.CancelCafeX instead.
        /// </summary>
        private bool is_cancelled;
        WiiUMugenPlugin _plugin = null;
        /// <summary>
        /// Keeps parsing state across the output lines of the setbootmode call.
        /// </summary>
        private CafeUpdateProgressCalculator calc = new CafeUpdateProgressCalculator();
        /// <summary>
        /// Filled by ReadHDDBankInfo and stays null until that call succeeds.
        /// </summary>
        private List<int> hddBankList;
        private List<int> hddFreeList;
        /// <summary>
        /// Serializes the bank-info output handler, because process output events can arrive on a
        /// thread other than the caller's.
        /// </summary>
        private object _readBankLock = new object();
        readonly bool _singleDevKit;
        private UpdateConfiguration _config;

        /// <summary>
        /// Starts as CancellationToken.None, which never reports cancellation. While it keeps that
        /// value, only Abort's flag stops the steps.
        /// </summary>
        private CancellationToken _token = CancellationToken.None;

        /// <summary>
        /// Throws ArgumentNullException for a null plugin or config. Throws MugenException when the
        /// tools folder, devkitmsg.exe or the image uploader cannot be found.
        /// </summary>
        public Update_MenuChanger(WiiUMugenPlugin plugin, UpdateConfiguration config)
        {
            if (plugin == null)
                throw new ArgumentNullException("plugin");
            if (config == null)
                throw new ArgumentNullException("config");

            this._plugin = plugin;
            this._config = config;
            this._singleDevKit = config.OptimizeForSerializedUpdates;

            imageuploader = Update_Util.GetBestImageUploaderBinaryFullPath(config);

            string tools_folder = Update_Util.mion_bridge_tools();
            if (tools_folder != null)
                devkitmsg = System.IO.Path.Combine(tools_folder, "devkitmsg.exe");
            // The null check comes first so that File.Exists is never reached with devkitmsg unset
            // when the tools folder is missing.
            if (tools_folder == null || !System.IO.File.Exists(devkitmsg) || !System.IO.File.Exists(imageuploader))
                throw new MugenException(Localization.WiiUPlugin_UnableToFindHBTools);

            if (config.Device != null && config.ProgressHandler != null)
                utils = new Update_Util(config);
        }

        /// <summary>
        /// Lists every bank number from 0 to the reported maximum, used or free.
        /// </summary>
        public List<int> HDDBanks
        {
            get { return hddBankList; }
            private set { hddBankList = value; }
        }

        /// <summary>
        /// Holds the subset of HDDBanks that the bank listing did not report as in use.
        /// </summary>
        public List<int> HDDFree
        {
            get { return hddFreeList; }
            private set { hddFreeList = value; }
        }

        /// <summary>
        /// Sends "stop" to CafeX, appending any extra arguments after a space. Any exception from
        /// the call and any nonzero return code both become the same MugenException. When the run
        /// is cancelled, the method returns quietly.
        /// </summary>
        public void cafestop(string root, string arguments = null)
        {
            if (is_cancelled || _token.IsCancellationRequested)
                return;

            int rc;
            try
            {
                utils.ReportUpdateProgress(0, Localization.WiiUPlugin_ResettingDevice);
                if (string.IsNullOrEmpty(arguments))
                    rc = utils.CallCafeX("stop");
                else
                    rc = utils.CallCafeX("stop " + arguments);
            }
            catch (Exception e)
            {
                throw new MugenException(Localization.WiiUPlugin_UnableToResetDevice, e);
            }
            if (rc != 0)
                throw new MugenException(Localization.WiiUPlugin_UnableToResetDevice);
        }

        /// <summary>
        /// Delegates the work to utils.recover. Cancellation exceptions pass through untouched;
        /// other errors are logged and wrapped in HardwareException. A nonzero code is reported as
        /// "expected SUCCEEDED, got X" before the exception is thrown.
        /// </summary>
        public void prepare_device(string root, bool singleDevKit)
        {
            if (is_cancelled || _token.IsCancellationRequested)
                return;

            int rc;
            try
            {
                utils.ReportUpdateProgress(0, Localization.WiiUPlugin_PreparingDevice);
                rc = utils.recover(root, singleDevKit);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                var exception = new HardwareException(Localization.WiiUPlugin_PrepareFailure, ex);                
                Logger.Instance.Log(exception,true);

                throw exception;
            }

            if (rc != 0)
            {
                utils.ReportUpdateProgress(100, String.Format(Localization.WiiUPlugin_ExpectingCafeXrc, Update_Util.CAFEX_RC_str(Update_Util.CAFEX_RC.SUCCEEDED), Update_Util.CAFEX_RC_str((Update_Util.CAFEX_RC)rc)));
                var exception = new HardwareException(Localization.WiiUPlugin_PrepareFailure);
                Logger.Instance.Log(exception,true);

                throw exception;
                
            }
            utils.ReportUpdateProgress(100, Localization.WiiUPlugin_PrepareSuccess);
        }

        /// <summary>
        /// Switches the device to NAND boot through CafeX and then records the result on the
        /// WiiUDevice held by utils. On failure the device is still written back with SetMionPs,
        /// with its fields unchanged, before the exception is thrown.
        /// </summary>
        public void setbootmode(string root)
        {
            if (is_cancelled || _token.IsCancellationRequested)
                return;

            int progress = 0;
            utils.ReportUpdateProgress(0, Localization.WiiUPlugin_SettingToNAND);

            WiiUDevice Device = utils.device.Device as WiiUDevice;
            int rc = utils.CallCafeX("setbootmode NAND", (args) =>
                {
                    // A null line is mapped to 100, so the bar reads complete once output ends.
                    if (args == null || args.Data == null)
                        return 100;

                    // The previous value is passed in so the calculator can build on it or keep it
                    // when a line carries no progress.
                    progress = calc.CalculateProgress(args.Data, progress);
                    return progress;
                });


            if (rc != 0)
            {
                utils.SetMionPs(root, Device);
                utils.ReportUpdateProgress(100, string.Format(Localization.WiiUPlugin_ExpectingCafeXrc, Update_Util.CAFEX_RC_str(Update_Util.CAFEX_RC.SUCCEEDED), Update_Util.CAFEX_RC_str((Update_Util.CAFEX_RC)rc)));
                var exception = new HardwareException(Localization.WiiUPlugin_UnableToSetNAND);
                Logger.Instance.Log(exception,true);
                throw exception;
            }

            // Stores the SDK version found under root and the NAND boot mode before SetMionPs
            // writes the device back.
            Device.sdkver_s = PotentialVersions.FindSDKVersion(root);
            Device.bootmode_s = "NAND";
            utils.SetMionPs(root, Device);
            utils.ReportUpdateProgress(100, Localization.WiiUPlugin_DeviceInNAND);
        }

        static private object _imageUploaderLock = new object();
        /// <summary>
        /// Runs the uploader with -bankinfo and parses its output line by line. Example:
        /// "MaxBankNum : 3" allocates inuse[0..3], "&lt;BankNo.&gt;" starts the listing, "1: ..."
        /// marks bank 1 as used, and "Done." ends the listing. The result is HDDBanks = [0,1,2,3]
        /// and HDDFree = [0,2,3].
        /// </summary>
        public void ReadHDDBankInfo(WiiUDevice device)
        {
            if (is_cancelled || _token.IsCancellationRequested)
                return;

            int maxbank = -1;
            bool listing_banks = false;
            bool[] inuse = null;

            string args_str = "-ip " + device.ipaddr_s + " -bankinfo";

            // The lambda captures maxbank, listing_banks and inuse, so the handler's writes are
            // visible to the code that runs after WaitForExit.
            DataReceivedEventHandler bankinfo_out = delegate(Object s, DataReceivedEventArgs e)
            {
                lock (_readBankLock)
                {
                    if (e == null || e.Data == null)
                        return;

                    if (e.Data.StartsWith("MaxBankNum :"))
                    {
                        // Splitting at the first colon only keeps any later colons in the value
                        // part.
                        if (int.TryParse(e.Data.Split(new[] { ':' }, 2)[1].Trim(), out maxbank))
                        {
                            inuse = new bool[maxbank + 1];
                        }
                    }
                    else if (e.Data.StartsWith("<BankNo.>"))
                    {
                        listing_banks = true;
                    }
                    else if (listing_banks)
                    {
                        if (e.Data.StartsWith("Done."))
                        {
                            listing_banks = false;
                        }
                        else
                        {
                            int bankid;
                            // Bank lines are read by the number before the first colon. Such lines
                            // are skipped until a MaxBankNum line has allocated the array.
                            if (inuse != null && int.TryParse(e.Data.Split(new[] { ':' }, 2)[0].Trim(), out bankid))
                                inuse[bankid] = true;
                        }
                    }
                }
            };

            var imageuploaderProcess = utils.StartProcess(imageuploader, args_str, bankinfo_out);
            imageuploaderProcess.WaitForExit();


            // maxbank stays -1 when no MaxBankNum line appeared, so a zero exit code without that
            // line still fails.
            if (imageuploaderProcess.GetExitCode() != 0 || maxbank < 0)
            {
                var exception = new HardwareException("Could not determine max bank number.");
                Logger.Instance.Log(exception,true);

                throw exception;
            }

            HDDBanks = new List<int>();
            HDDFree = new List<int>();
            // The upper bound is inclusive because bank numbers run from 0 to MaxBankNum.
            for (int i = 0; i <= maxbank; i++)
            {
                HDDBanks.Add(i);
                if (!inuse[i])
                    HDDFree.Add(i);
            }
        }


        /// <summary>
        /// Uploads the image file named by wumad.wumad into the given bank with a 600-second
        /// uploader timeout, then asks the device over HTTP to eject the disc. Unlike the first
        /// four steps, this one and all later steps throw on cancellation instead of returning.
        /// </summary>
        public void uploadimg(WiiUDevice device, WiiUMenuVersion wumad, int banknum)
        {
            if (is_cancelled || _token.IsCancellationRequested)
            {
                // Throws only if the token is cancelled; when only the Abort flag is set, the next
                // line throws instead.
                _token.ThrowIfCancellationRequested();
                throw new OperationCanceledException();
            }
            string devip = device.ipaddr_s;
            string args_str = string.Format("-ip {0} -upload {1} -w {2} -timeout {3}", devip, banknum, wumad.wumad, 600);
            int rc = 0;
            int progress = 0;

            Regex re = new System.Text.RegularExpressions.Regex(@"Upload Progress: (\d+)%");
            // Each output line is reported with the last percentage seen. For example, "Upload
            // Progress: 45%" sets 45, and any following non-matching lines also show 45.
            DataReceivedEventHandler imguploader_recv = delegate(object sender, DataReceivedEventArgs e)
            {
                if (e != null && e.Data != null)
                {
                    Match m = re.Match(e.Data);
                    if (m.Success)
                        progress = Int32.Parse(m.Groups[1].Value);
                    utils.ReportUpdateProgress(progress, e.Data);
                }

            };

            try
            {
                utils.ReportUpdateProgress(0, Localization.WiiUPlugin_UploadingMenuChangerWumad);
                var imageuploaderProcess = utils.StartProcess(imageuploader, args_str, imguploader_recv);
                rc = imageuploaderProcess.GetExitCode();


                utils.ReportUpdateProgress(90, Localization.WiiUPlugin_CheckingWumadImage);
                var client = new WebClient();
                // need to eject and re-insert disc to remount filesystem
                var response = client.DownloadString("http://" + devip + "/mion/status.cgi?operation=eject&disc=in");

                utils.ReportUpdateProgress(100, Localization.WiiUPlugin_MenuChangerInstallerPresent);

            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {                
                var exception = new HardwareException(Localization.WiiUPlugin_UnableToUploadMenuChangerWumad, ex);
                Logger.Instance.Log(exception,true);
                throw exception;                
            }

            // Checked after the try block, so a nonzero uploader exit code produces a
            // HardwareException with no inner exception.
            if (rc != 0)
            {
                var exception = new HardwareException(Localization.WiiUPlugin_UnableToUploadMenuChangerWumad);
                Logger.Instance.Log(exception,true);
                throw exception;
            }
        }


        /// <summary>
        /// Boots the given bank with update_check and returns the path of the first update
        /// candidate the device reports. Before the ping line, the callback returns 33. On the ping
        /// line it runs the devkitmsg soft-launch and waits for it to finish. After that, it reads
        /// "Checking" lines, and a line matching the pattern returns EXIT. Example: "Checking
        /// Update_A at /vol/storage_odd02/x..." yields "/vol/storage_odd02/x".
        /// </summary>
        public string find_update(string root, int banknum)
        {
            if (is_cancelled || _token.IsCancellationRequested)
            {
                _token.ThrowIfCancellationRequested();
                throw new OperationCanceledException();
            }
            int launchPort = SessionManagerUtil.GetLaunchControlPort(_config);

            var rc = 0;
            string cafex_commands = string.Format("on -e h:{0} -c update_check -c exit", banknum);
            string devkitmsg_args = string.Format("\"title_softlaunch {0} {1} hfiomlc\" -v -p {2}",
                Update_MenuChanger.OS_ID, Update_MenuChanger.SYSCONFIG_TITLE_ID, launchPort);

            DataReceivedEventHandler dkmsg_out = delegate(Object s, DataReceivedEventArgs e)
            {
                if (e != null)
                    utils.ReportUpdateProgress(33, e.Data);
            };
            string update_path = null;

            Regex re = new Regex(@"Checking Update_\S+ at (/vol/storage_odd02/\S+)\.\.\.");
            utils.ReportUpdateProgress(0, Localization.WiiUPlugin_CheckingMenuChangerUpload);
            bool already_restarted = false;

            rc = utils.CallCafeX(cafex_commands, (args) =>
            {
                // If output ends before a path is found, this throws from inside the CafeX
                // callback rather than returning a code.
                if (args.Data == null)
                    throw new MugenException(Localization.WiiUPlugin_UnableToFindWumad);
                else if (already_restarted)
                {
                    if (args.Data.Contains("Checking"))
                    {
                        Match m = re.Match(args.Data);
                        if (m.Success)
                        {
                            update_path = m.Groups[1].Value;
                            return (int)Update_Util.CAFEX_RC.EXIT;
                        }
                        else
                            return 66;
                    }
                }
                else if (args.Data.Contains("PCFS: Ping complete."))
                {
                    already_restarted = true;
                    var uploaderProcess = utils.StartProcess(devkitmsg, devkitmsg_args, dkmsg_out);
                    uploaderProcess.WaitForExit();
                }
                return 33;
            });
            // Any code other than EXIT means no path was captured, so the method throws even
            // though update_path may still be null.
            if (rc != (int)Update_Util.CAFEX_RC.EXIT)
            {                
                utils.ReportUpdateProgress(100, string.Format(Localization.WiiUPlugin_ExpectingCafeXrc, Update_Util.CAFEX_RC_str(Update_Util.CAFEX_RC.EXIT), Update_Util.CAFEX_RC_str((Update_Util.CAFEX_RC)rc)));
                var ex = new MugenException(Localization.WiiUPlugin_UnableToFindWumad);

                throw ex;
            }

            utils.ReportUpdateProgress(100, Localization.WiiUPlugin_BankUploadCompleted);
            return update_path;
        }

        /// <summary>
        /// Sends "prodarea {region}" and "sys_mode 1" through CafeX, using the same ping,
        /// soft-launch and wait sequence as find_update. Success is either a "sysconf: shutdown"
        /// line or an "*APPLICATION EXITED 0*" line after the restart.
        /// </summary>
        public void setregion(string root, int region)
        {
            if (is_cancelled || _token.IsCancellationRequested)
            {
                _token.ThrowIfCancellationRequested();
                throw new OperationCanceledException();
            }
            int launchPort = SessionManagerUtil.GetLaunchControlPort(_config);

            int rc;
            var cafex_commands = string.Format("on -c \"prodarea {0}\" -c \"sys_mode 1\" -c \"exit\"", region);
            string devkitmsg_args = string.Format("\"title_softlaunch {0} {1} hfiomlc\" -v -p {2}",
                Update_MenuChanger.OS_ID, Update_MenuChanger.SYSCONFIG_TITLE_ID, launchPort);

            DataReceivedEventHandler dkmsg_out = delegate(object s, DataReceivedEventArgs e)
            {
                if (e != null)
                    utils.ReportUpdateProgress(33, e.Data);
            };

            // This check sits outside the try block, so a missing device raises a plain
            // NullReferenceException and is not wrapped in HardwareException.
            if (utils.device == null || utils.device.Device == null)
                throw new NullReferenceException();

            try
            {
                utils.ReportUpdateProgress(0, Localization.WiiUPlugin_SettingMenuChangerRegion);
                bool alreadyRestarted = false;
                bool succesfulShutdown = false;

                rc = utils.CallCafeX(cafex_commands, (args) => 
                {
                    if (args.Data == null)
                        return 33;
                    if (alreadyRestarted)
                    {
                        // After the restart, any other line only sets progress to 66 and lets the
                        // call continue.
                        if (args.Data.Contains("sysconf: shutdown") || args.Data.Contains("*APPLICATION EXITED 0*"))
                        {
                            succesfulShutdown = true;
                            return (int)Update_Util.CAFEX_RC.EXIT;
                        }
                        else
                            return 66;
                    }
                    else if (args.Data.Contains("PCFS: Ping complete."))
                    {
                        alreadyRestarted = true;
                        var uploaderProcess = utils.StartProcess(devkitmsg, devkitmsg_args, dkmsg_out);
                        uploaderProcess.WaitForExit();
                    }
                    return 33;
                });
                // On success the method returns here, so the return-code check below runs only
                // when neither shutdown line was seen.
                if (succesfulShutdown)
                {
                    utils.ReportUpdateProgress(100, Localization.WiiUPlugin_MenuChangerRegionCompleted);
                    return;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                var exception = new HardwareException(Localization.WiiUPlugin_MenuChangerRegionFailed, ex);
                Logger.Instance.Log(exception,true);
                throw exception;
            }

            if (rc != (int)Update_Util.CAFEX_RC.EXIT)
            {
                utils.ReportUpdateProgress(100, string.Format(Localization.WiiUPlugin_ExpectingCafeXrc, Update_Util.CAFEX_RC_str(Update_Util.CAFEX_RC.EXIT), Update_Util.CAFEX_RC_str((Update_Util.CAFEX_RC)rc)));
                var exception = new HardwareException(Localization.WiiUPlugin_MenuChangerRegionFailed);
                Logger.Instance.Log(exception, true);
                throw exception;
            }                       
        }

        /// <summary>
        /// Starts a background task that runs PairDRC.rpx and returns right away. The outcome
        /// reaches the caller only through the three handlers and progress reports. needsPairing
        /// receives the PIN digits, and then exactly one of donePairing or pairingNotRequired is
        /// raised, depending on whether a PIN was shown.
        /// </summary>
        public void pairdrc(string root, WiiUMenuChanger.PairDRCEventHandler needsPairingEventHandler, EventHandler pairingNotRequiredEventHandler, EventHandler donePairingEventHandler)
        {
            if (is_cancelled || _token.IsCancellationRequested)
            {
                _token.ThrowIfCancellationRequested();
                throw new OperationCanceledException();
            }

            char[] suits = new[] { '♠', '♥', '♦', '♣' };
            int[] intcode = new int[4];
            int rc;
            int progress = 0;
            bool pairingRequested = false;

            var callback = new Func<DataReceivedEventArgs, int>(
                (args) =>
                {
                    if (args == null || args.Data == null)
                        return 100;
                    // Lines unrelated to PAIR_DRC lift progress to at least 33 without lowering a
                    // higher value.
                    if (!args.Data.Contains("* PAIR_DRC"))
                    {
                        if (progress < 33)
                            progress = 33;
                        return progress;
                    }
                    if (args.Data.Contains("ERROR"))
                    {
                        var ex = new HardwareException("Cafe Error during pairing: " + args.Data);
                        Logger.Instance.Log(ex, true);

                        throw ex;
                    }
                    // Example: "pincode = 2031" gives intcode [2,0,3,1] and the display string "'
                    // ♦ ♠ ♣ ♥ '", because each digit indexes the suits array.
                    int idx = args.Data.IndexOf("pincode = ");
                    if (idx >= 0)
                    {
                        progress = 66;

                        StringBuilder pin = new StringBuilder(12);
                        string codestr = args.Data.Substring(idx + ("pincode = ").Length, 4);
                        if (codestr.Length == 4)
                        {
                            pin.Append("' ");
                            for (int i = 0; i < 4; i += 1)
                            {
                                // GetNumericValue returns -1 for a non-digit; that digit is
                                // skipped and its intcode slot keeps 0.
                                int temp = (int)Char.GetNumericValue(codestr, i);
                                if (temp >= 0)
                                {
                                    intcode[i] = temp;
                                    pin.Append(suits[temp]);
                                    pin.Append(' ');
                                }
                            }
                            pin.Append("'");
                        }
                        if (needsPairingEventHandler != null)
                        {
                            pairingRequested = true;
                            needsPairingEventHandler(this, new PairDRCEventArgs(intcode));
                        }
                        utils.ReportUpdateProgress(progress, string.Format(Localization.WiiUPlugin_MenuChangerPairingCodes, pin.ToString()));
                    }
                    return progress;
                });

            // Changes the working directory for the whole process to the assembly's folder, so the
            // relative PairDRC.rpx, app.xml and cos.xml paths resolve there.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            if (!File.Exists("PairDRC.rpx"))
            {
                var ex = new HardwareException(Localization.WiiUPlugin_MenuChangerFilesCorrupted);
                Logger.Instance.Log(ex, true);

                throw ex;
            }

            // Captured here and reapplied inside the task, so localized messages on the worker
            // thread use the caller's cultures.
            var cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            var uiCultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;            
            new Task(() =>
            {
                try
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = uiCultureInfo;

                    utils.ReportUpdateProgress(0, Localization.WiiUPlugin_PairingDRC);
                    File.Delete("app.xml");
                    File.Delete("cos.xml");

                    // The pairing run gets a 300-second CafeX timeout, and the previous value is
                    // put back once the call returns.
                    int oldTimeout = utils.timeout;
                    utils.timeout = 300;
                    rc = utils.CallCafeX("run PairDRC.rpx", callback);
                    utils.timeout = oldTimeout;

                    // pairingRequested is set only when a PIN line reached a non-null needsPairing
                    // handler, and that decides which completion handler is raised.
                    if (pairingRequested)
                    {
                        if (donePairingEventHandler != null)
                            donePairingEventHandler(this, new EventArgs());
                    }
                    else
                    {
                        if (pairingNotRequiredEventHandler != null)
                            pairingNotRequiredEventHandler(this, new EventArgs());
                    }

                    utils.ReportUpdateProgress(100, Localization.WiiUPlugin_DRCPairingCompleted);
                }
                catch (Exception ex)
                {
                    // The method has already returned to its caller, so failures are logged here
                    // before they are rethrown on the task.
                    var exception = new HardwareException(Localization.WiiUPlugin_DRCPairingFailed, ex);
                    Logger.Instance.Log(exception, true);

                    throw exception;
                }

                if (rc != 0)
                {
                    var ex = new HardwareException(Localization.WiiUPlugin_DRCPairingFailed);
                    Logger.Instance.Log(ex, true);

                    throw ex;
                }

            }).Start();
        }

        /// <summary>
        /// These two title IDs are passed as the arguments of devkitmsg's title_softlaunch command
        /// in find_update, setregion and do_update.
        /// </summary>
        const string OS_ID = "0x000500101000400A";
        const string SYSCONFIG_TITLE_ID = "0x000500101f700500";
        /// <summary>
        /// Boots the bank with "update_launch {update_path}", using the same ping and soft-launch
        /// sequence. Success requires an "MCP: Update finalize" line after the restart and a
        /// CAFEX_RC.EXIT return code. Every exception, including cancellation and the
        /// MugenException thrown inside the try, is wrapped in a MugenException with the general
        /// failure message.
        /// </summary>
        public void do_update(WiiUMenuVersion wumad, string update_path, int banknum)
        {
            if (is_cancelled || _token.IsCancellationRequested)
            {
                _token.ThrowIfCancellationRequested();
                throw new OperationCanceledException();
            }
            int launchPort = SessionManagerUtil.GetLaunchControlPort(_config);

            int rc;
            string cafex_commands = string.Format("on -e h:{0} -c \"update_launch {1}\"", banknum, update_path);
            string devkitmsg_args = string.Format("\"title_softlaunch {0} {1} hfiomlc\" -v -p {2}",
                Update_MenuChanger.OS_ID, Update_MenuChanger.SYSCONFIG_TITLE_ID, launchPort);

            DataReceivedEventHandler dkmsg_out = delegate(object s, DataReceivedEventArgs e)
            {
                if (e != null)
                    utils.ReportUpdateProgress(33, e.Data);
            };

            try
            {
                utils.ReportUpdateProgress(0, Localization.WiiUPlugin_MenuChangerInstallationStart);
                bool alreadyRestarted = false;
                bool finishedSuccessfully = false;

                rc = utils.CallCafeX(cafex_commands, (args) =>
                {
                    if (args.Data == null)
                        return 33;
                    if (alreadyRestarted)
                    {
                        if (args.Data.Contains("MCP: Update finalize"))
                        {
                            finishedSuccessfully = true;
                            return (int)Update_Util.CAFEX_RC.EXIT;
                        }
                        else
                            return 66;
                    }
                    else if (args.Data.Contains("PCFS: Ping complete."))
                    {
                        alreadyRestarted = true;
                        var uploaderProcess = utils.StartProcess(devkitmsg, devkitmsg_args, dkmsg_out);
                        uploaderProcess.WaitForExit();
                    }
                    return 33;
                });
                if (!finishedSuccessfully || rc != (int)Update_Util.CAFEX_RC.EXIT)
                {
                    utils.ReportUpdateProgress(100, string.Format(Localization.WiiUPlugin_ExpectingCafeXrc, Update_Util.CAFEX_RC_str(Update_Util.CAFEX_RC.EXIT), Update_Util.CAFEX_RC_str((Update_Util.CAFEX_RC)rc)));
                    throw new MugenException(Localization.WiiUPlugin_MenuChangerNANDFailed);
                }
                utils.ReportUpdateProgress(100, Localization.WiiUPlugin_MenuChangerInstallationCompleted);
            }
            catch (Exception ex)
            {
                throw new MugenException(Localization.WiiUPlugin_MenuChangerFailed, ex);
            }
        }

        /// <summary>
        /// Deletes the uploaded image from the bank, boots the bank until "End of demo" appears,
        /// stops the device, and boots the bank again until "WUD_BCMFWCheck" appears. The return
        /// codes of these calls are not checked, so only an exception makes this step fail.
        /// </summary>
        public void wait_for_final_reset(WiiUDevice device, string root, int banknum)
        {
            if (is_cancelled || _token.IsCancellationRequested)
            {
                _token.ThrowIfCancellationRequested();
                throw new OperationCanceledException();
            }
            try
            {
                string devip = device.ipaddr_s;

                utils.ReportUpdateProgress(0, Localization.WiiUPlugin_MenuChangerRemovingWumad);
                string args_str = string.Format("-ip {0} -delete {1}", devip, banknum);
                utils.StartProcess(imageuploader, args_str).WaitForExit();

                utils.ReportUpdateProgress(10, Localization.WiiUPlugin_ResetingSettings);
                utils.CallCafeX(string.Format("on -h:{0}", banknum), (args) =>
                {
                    if (args.Data == null)
                        return 50;
                    return args.Data.Contains("End of demo") ? (int)Update_Util.CAFEX_RC.EXIT : 25;
                });

                utils.ReportUpdateProgress(60, "cafestop");
                utils.CallCafeX("stop");

                utils.CallCafeX(string.Format("on -h:{0}", banknum), (args) =>
                {
                    if (args.Data == null)
                        return 100;
                    return args.Data.Contains("WUD_BCMFWCheck") ? (int)Update_Util.CAFEX_RC.EXIT : 75;
                });

            }
            catch (Exception ex)
            {
                var exception = new HardwareException(Localization.WiiUPlugin_MenuChangerFailed, ex);
                Logger.Instance.Log(exception, true);

                throw exception;
            }
        }

        /// <summary>
        /// Cancels any CafeX call in progress and sets the flag for later steps. cafestop,
        /// prepare_device, setbootmode and ReadHDDBankInfo then return quietly; every other step
        /// throws OperationCanceledException.
        /// </summary>
        public void Abort()
        {
            if (utils != null)
            {
                utils.CancelCafeX();
                utils.ReportUpdateProgress(0, Localization.WiiUPlugin_MenuChangerInstallationAborted);
            }
            is_cancelled = true;
        }

        private readonly int THREAD_TIMEOUT_MS = 1000;
        /// <summary>
        /// Waits in 1000 ms slices so cancellation is noticed within about a second. It returns
        /// false whenever the token is cancelled at the end of a slice, even when the event fired
        /// during that same slice.
        /// </summary>
        private bool waiterHelper(AutoResetEvent eventToWait, CancellationToken token)
        {
            var succeeded = false;
            while (!succeeded)
            {
                succeeded = eventToWait.WaitOne(THREAD_TIMEOUT_MS);
                if (token.IsCancellationRequested)
                    return false;
            }

            return true;
        }
    }
}
