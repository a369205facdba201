/*
 * Drives a full menu changer installation on one Wii U devkit through a WiiUMenuChanger, either
 * interactively or from saved defaults, depending on the plugin mode. In standard mode the first
 * device to arrive shows a configuration dialog, whose choices are stored in the shared global
 * settings for every later device, and a pairing dialog then shows the gamepad code. In other
 * modes the region and bank come from the arguments or from the global configuration file. Once
 * the WiiUMenuChanger exists, both paths run the device steps in the same order and check the
 * cancellation token between them. Each ends in a finally block that stops the device and raises
 * the progress and completion handlers, and the _running flag keeps one instance from starting two
 * installs at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

using Cyletec.Mugen.WiiUMugenPlugin_Functions;
using Cyletec.NDI.UI;
using Cyletec.NDI.Infrastructure.Preferences; 

namespace Cyletec.Mugen
{
    internal class WiiUMenuChangerModel
    {
        /// <summary>
        /// _running is set under syncLock and cleared in the finally of either install path;
        /// _succeeded decides whether the final stop keeps the device powered.
        /// </summary>
        private Boolean _running                   = false;
        private Boolean _succeeded                 = false;

        private WiiUMugenPlugin.GlobalConfigurationSettings _globalSettings = null;
        private Boolean _singleDevKit              = false;
        private UpdateConfiguration _config        = null;

        private WiiUMugenPlugin _plugin         { get; set; }
        private PluginMode _mode                { get; set; }
        private DeviceFound _deviceFound        { get; set; }
        private WiiUMenuVersion _wumad          { get; set; }
        private CancellationToken _token        { get; set; }
        private NDIHardwareUpdateProgressEventHandler _progress { get; set; }
        private NDIHardwareUpdateCompletedEventHandler _completion  { get;   set; }

        /// <summary>
        /// Poll interval for waiterHelper, so a cancellation is noticed within about one second
        /// while waiting for user or device events.
        /// </summary>
        private readonly Int32 THREAD_TIMEOUT_MS         = 1000;
        /// <summary>
        /// Keys read from the global configuration file in non-standard mode.
        /// </summary>
        private readonly String DEFAULTBANK_SETTINGNAME  = "defaultBank";
        private readonly String DEFAULTREGION_SETTINGNAME= "defaultRegion";

        public WiiUMenuChangerModel(WiiUMenuVersion wumad, UpdateConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            if (config.GlobalSettings == null)
            {
                throw new ArgumentNullException("config.GlobalSettings");
            }
            this._config        = config;
            this._globalSettings= config.GlobalSettings;
            this._deviceFound   =  config.Device;
            // The found device's plugin must be a WiiUMugenPlugin; its mode, read below, decides
            // between the dialog path and the headless path.
            this._plugin        = _deviceFound.plugin as WiiUMugenPlugin;
            if (this._plugin == null)
            {
                throw new ArgumentException("plugin");
            }
            this._mode          = _deviceFound.plugin.Mode;
            this._wumad         = wumad;

            // Cancellation, progress and completion all come from the configuration; completion is
            // raised at the end of either install path.
            this._token         = config.CancellationToken;
            this._progress      = config.ProgressHandler;
            this._completion    = config.CompletionHandler;

            this._singleDevKit  = config.OptimizeForSerializedUpdates;
        }

        private Object syncLock  = new Object();

        /// <summary>
        /// Menu changer in the new plugin model takes the following approach:
        /// 1) pass in a callback to the conf handler to synchronously configure the menu changer before anything is done on the wiiu
        /// </summary>
        public void InstallMenuChanger(Int32 banknum = -1, String region="")
        {
            // Testing and setting _running under the lock means two concurrent calls cannot both
            // start; the second call returns without reporting completion.
            lock (syncLock)
            {
                if (_running)
                {
                    //ALERT! you should not see this, it means that the WiiUMenuChangerModel in HW step is not
                    //singleton
                    return;
                }
                _running = true;
                _succeeded = false;
            }
            // The arguments are ignored in standard mode, where the dialog supplies the region and
            // bank.
            if (this._mode == PluginMode.STANDARD_MODE)
            {
                InstallMenuChangerUI();
            }
            else
            {
                var config = WiiUMugenPluginUtils.ReadWiiUMenuChangerConfiguration(Utils.NDIGlobalConfigurationFilePath);
                // Region precedence is the argument, then defaultRegion from the file, then "USA";
                // for example, an empty argument with no key in the file gives "USA".
                if (String.IsNullOrEmpty(region))
                {
                    region = "USA";
                    if (config.ContainsKey(DEFAULTREGION_SETTINGNAME))
                    {
                        region = config[DEFAULTREGION_SETTINGNAME];
                    }
                }
                // The file's defaultBank applies only when no bank was passed; with "2" in the
                // file, banknum becomes 2.
                if (banknum == -1 && config.ContainsKey(DEFAULTBANK_SETTINGNAME))
                {
                    // When parsing fails, TryParse sets banknum to 0, so it is put back to -1 to
                    // keep free-bank selection.
                    if (!Int32.TryParse(config[DEFAULTBANK_SETTINGNAME], out banknum))
                    {
                        banknum = -1;
                        Logger.Instance.Log("Unable to parse banknum from configuration file.  Will use either a free, or the last one if none is unused.", ErrorLevel.Log, true);
                    }
                }
                InstallMenuChangerShell(banknum, region);
            }
        }

        private void InstallMenuChangerShell(Int32 banknum, String region)     // Helper method to all forms of InstallMenuChanger
        {
            // A new wrapper is created for each run, so its cached bank lists start empty and are
            // read after the reboot below.
            WiiUMenuChanger menuChangerModel = new WiiUMenuChanger(_plugin, _wumad, _config);
            Exception installException = null;
            try
            {
                // Cancellation before the first step is handled below, so the device is stopped
                // and completion is still reported.
                _token.ThrowIfCancellationRequested();
                menuChangerModel.StopDevice();
                // Each return inside the try still runs the finally, so the device is stopped and
                // completion is reported with the cancelled flag taken from the token.
                if (_token.IsCancellationRequested) return;
                menuChangerModel.PrepareDevice();
                if (_token.IsCancellationRequested) return;
                menuChangerModel.SetBootMode(_deviceFound.plugin);

                if (banknum < 0)
                {
                    // GetMaxBank runs first and reads both lists from the rebooted device. A free
                    // bank wins; otherwise the last bank is overwritten. With banks [0, 1, 2] and
                    // free list [1] the result is 1; with no free bank it is 2.
                    Int32 maxBank = menuChangerModel.GetMaxBank();
                    Int32 freeBank = menuChangerModel.GetFreeBank();
                    if(freeBank != -1)
                    {
                        banknum = freeBank;
                    }
                    else
                    {
                        banknum = maxBank;
                    }
                }
                if (_token.IsCancellationRequested) return;
                // A configured bank above the last one throws ArgumentOutOfRangeException here,
                // and the catch below reports it as a failure.
                menuChangerModel.SetBankNumber(banknum);
                if (_token.IsCancellationRequested) return;
                menuChangerModel.UploadWumad();
                if (_token.IsCancellationRequested) return;
                menuChangerModel.FindUpload();
                if (_token.IsCancellationRequested) return;
                menuChangerModel.SetRegion(region);
                if (_token.IsCancellationRequested) return;

                // Any of the three pairing events releases the wait; they are subscribed before
                // PairDRC because it receives the events' current delegates.
                AutoResetEvent pairingdone = new AutoResetEvent(false);
                menuChangerModel.DonePairing += (object s, EventArgs e) => { pairingdone.Set(); };
                menuChangerModel.PairingNotRequired += (object s, EventArgs e) => { pairingdone.Set(); };
                Boolean needspairing = false;
                menuChangerModel.NeedsPairing += (object s, PairDRCEventArgs e) => {
                    needspairing = true;
                    pairingdone.Set();  //If this is set, we dont care if the pairing occurs in the menu changer because the device will be unsynced
                };
                menuChangerModel.PairDRC();
                // If cancelled while waiting, the install returns here before InstallWMC.
                if (!waiterHelper(pairingdone, _token)) return;  //wait here until we know that we will either need or not need to pair
   
                // In this path, a gamepad that needs pairing fails the install with a
                // HardwareException before anything is installed.
                if (needspairing)
                {
                    throw new HardwareException(Localization.WiiUPlugin_MenuChangerUnpairedDRCDuringCmd);
                }
                // A cancellation during InstallWMC is caught by the check below, before the
                // reset.
                menuChangerModel.InstallWMC();              // Do Update
                if (_token.IsCancellationRequested) return;
                menuChangerModel.ResetDevice();             // Blocks until done

                _succeeded = true;
                _deviceFound.status = Localization.WiiUPlugin_MenuChangerFinished;

                Logger.Instance.Log(_deviceFound.status, ErrorLevel.Info, true);
            }
            catch (Exception e)
            {
                // The exception is not rethrown in this path; it is only logged, shown in the
                // device status and passed to the completion handler. A cancellation thrown above
                // also ends up here as an OperationCanceledException.
                installException = e;
                HardwareException hwEx = new HardwareException(e.Message, e);
                Logger.Instance.Log(hwEx, true);
                _deviceFound.status  = e.Message;
                return;
            }
            finally
            {
                try
                {
                    // The final stop runs on every exit, including the early returns; its own
                    // failures are ignored, so the handlers below still run.
                    if (_succeeded)
                    {
                        menuChangerModel.StopDevice(arguments: "-hostonly");    // Don't power off on success
                    }
                    else
                    {
                        menuChangerModel.StopDevice();                          // Do power off on failure
                    }
                }
                // Don't care if fails, its already in a fail state
                catch { }

                // _running is cleared before the handlers are raised, so a handler that starts
                // another install on this instance is not refused.
                _running = false;

                if (_progress != null)
                {
                    _progress(this, new NDIHardwareUpdateProgressEventArgs(100, _deviceFound));
                }
                if (_completion != null)
                {
                    // Cancelled is reported from the token only; installException is null both on
                    // success and when a cancellation is noticed between steps.
                    _completion(this, new NDIHardwareUpdateCompletedEventArgs(_deviceFound, _token.IsCancellationRequested, installException));
                }
            }
        }

        private static Object _multiUiLock = new Object();

        /// <summary>
        /// In this interactive install, the configuration dialog is shown at most once across all
        /// devices that share the global settings. The same device steps then run, with a pairing
        /// dialog in place of the headless pairing check. Unlike the headless path, failures are
        /// rethrown after logging.
        /// </summary>
        private void InstallMenuChangerUI()
        {
            var menuChangerModel = new WiiUMenuChanger(_plugin, _wumad, _config);
            Boolean uiSuccess = false;
            Exception installException = null;

            try
            {
                menuChangerModel.GetFreeBank(); //need this to figure out if we have a new hdd or old hdd... will cause hdd read
                menuChangerModel.GetRegionList();  //need this to figure out region.. at 1.4 should be USA all the time
                _token.ThrowIfCancellationRequested();
                AutoResetEvent userInputEvent = new AutoResetEvent(false);
                // The check is done twice: the unlocked check skips the lock once the settings
                // exist, and the re-check inside the lock makes devices that waited on the first
                // dialog reuse its result instead of opening their own.
                if (!_globalSettings.IsMenuChangerInitialized && !_globalSettings.IsCancelled)
                {
                    lock (_globalSettings.SynchronizationObject)
                    {
                        if (!_globalSettings.IsMenuChangerInitialized && !_globalSettings.IsCancelled)
                        {
                            var configurationVm = new MenuChangerConfigurationViewModel(menuChangerModel, _plugin, _singleDevKit);
                            // With a single devkit the dialog lists the real bank numbers read
                            // from this device; otherwise it offers only First and Last, which
                            // apply to every device whatever its own bank count.
                            if (_singleDevKit)
                            {
                                configurationVm.HDDBankList = new NDIObservableCollection<String>(menuChangerModel.GetBankList());
                                configurationVm.FreeBankText = Localization.WiiUPlugin_AutoSelectHDDText;
                            }
                            else
                            {
                                configurationVm.HDDBankList = new NDIObservableCollection<String>(new String[] { Localization.WiiUPlugin_First, Localization.WiiUPlugin_Last });
                                configurationVm.FreeBankText = Localization.WiiUPlugin_UseFreeBankText;
                            }           

                            // OK is enabled only once the dialog reports that it is configured;
                            // both buttons release userInputEvent and close the dialog, and Abort
                            // also cancels the wrapper.
                            configurationVm.Button0Command = new RelayCommand(
                                () =>
                                {
                                    userInputEvent.Set();
                                    configurationVm.DialogView.ViewClose();
                                },
                                () =>
                                {
                                    return configurationVm.IsConfigured;
                                });

                            configurationVm.Button0Text = Localization.InstallerViewModel_OK;
                            configurationVm.Button1Command = new RelayCommand(
                                () =>
                                {
                                    menuChangerModel.Abort();
                                    userInputEvent.Set();
                                    configurationVm.DialogView.ViewClose();
                                });
                            configurationVm.Button1Text = Localization.InstallerViewModel_HardwareUpdate_AbortButton;

                            _plugin.generateDialogEvent(configurationVm);
                            // Blocks the install thread until a button is pressed or the token is
                            // cancelled.
                            uiSuccess = waiterHelper(userInputEvent, _token);

                            if (!uiSuccess || menuChangerModel.IsCancelled || !configurationVm.IsConfigured)
                            {
                                // Setting the shared IsCancelled makes every other device, whether
                                // waiting on the lock or arriving later, see uiSuccess as false
                                // and cancel too.
                                _globalSettings.IsCancelled = true;
                                throw new OperationCanceledException();
                            }
                            else
                            {
                                // For a numeric choice, val is the parsed bank number; for the
                                // First or Last labels TryParse fails and leaves 0, and
                                // PreferredBankFromString marks those choices as First or Last.
                                Int32 val = -1;
                                Int32.TryParse(configurationVm.HDDBankSelected, out val);
                                _globalSettings.InitializeMenuChangerSettings(configurationVm.RegionSelected, -1, -1, PreferredBankFromString(configurationVm.HDDBankSelected), configurationVm.AutoSelectHDDBank, val);
                            }
                        }
                        else
                        {
                            uiSuccess = !_globalSettings.IsCancelled;
                        }
                    }
                }
                else
                {
                    uiSuccess = !_globalSettings.IsCancelled;
                }
                if (!uiSuccess || menuChangerModel.IsCancelled)
                {
                    throw new OperationCanceledException();
                }
                menuChangerModel.StopDevice();
                if (_token.IsCancellationRequested) return;
                menuChangerModel.PrepareDevice();
                if (_token.IsCancellationRequested) return;
                menuChangerModel.SetBootMode(_deviceFound.plugin);
                if (_token.IsCancellationRequested) return;

                //The Wii U should now be booted from USB/NAND with Mugen and the bridge supporting
                //the result from GetFreeBank should be used to set the bank if we are using a free bank
                //Otherwise use the usr selected bank
                Int32 bank = -1;
                List<String> banks = menuChangerModel.GetBankList();

                //find free bank number if specified
                if (_globalSettings.UseFreeBank)
                {
                    foreach (String bankString in banks)
                    {
                        if (!menuChangerModel.IsBankInUse(Int32.Parse(bankString)))
                        {
                            bank = Int32.Parse(bankString);
                            break;
                        }
                    }
                }

                //if we are here, we either dont have USE_FREE_BANK_ON_SELECF_CONF_HDD in the swcnfig,
                //OR the call to GetFreeBank resulted in a bank number that was out of range. In either case, use preferred bank
                if (bank == -1)
                {
                    //use preferred bank
                    if (_globalSettings.PreferredBank == PreferredBank.First)
                    {
                        // First means bank 0 literally and Last means the last entry of this
                        // device's list, for example "3" from ["0","1","2","3"]; otherwise the
                        // number chosen in a single-devkit dialog is used.
                        bank = 0;
                    }
                    else if (_globalSettings.PreferredBank == PreferredBank.Last)
                    {
                        bank = Int32.Parse(banks.Last());
                    }
                    else
                    {
                        bank = _globalSettings.MenuChangerUserSelectedBank;
                    }
                }

                // An out-of-range bank throws here, such as a user-selected 3 on a device whose
                // last bank is 2.
                menuChangerModel.SetBankNumber(bank);
                if (_token.IsCancellationRequested) return;
                menuChangerModel.UploadWumad();
                if (_token.IsCancellationRequested) return;
                menuChangerModel.FindUpload();
                if (_token.IsCancellationRequested) return;
                menuChangerModel.SetRegion(_globalSettings.Region);
                if (_token.IsCancellationRequested) return;
                // The same event, already consumed by the dialog wait, is cleared and reused for
                // the pairing wait.
                userInputEvent.Reset();

                int[] symbolList = null;

                Boolean aborted = false;

                // Abort on the pairing dialog sets aborted, cancels the wrapper and releases the
                // wait.
                var pairingVm = new MenuChangerDRCPairingControlViewModel(menuChangerModel, _plugin);
                pairingVm.Button0Command = new RelayCommand(
                                () =>
                                {
                                    aborted = true;
                                    menuChangerModel.Abort();
                                    userInputEvent.Set();
                                });
                pairingVm.Button0Text = Localization.InstallerViewModel_HardwareUpdate_AbortButton;

                var pairDrc = new WiiUMenuChanger.PairDRCEventHandler(
                    (object sender, PairDRCEventArgs args) =>
                    {
                        // A repeated code is skipped, so the dialog is not updated again; a code
                        // without exactly four symbols aborts the install, and the dialog is
                        // raised only the first time it is given arguments.
                        if (args == null || args.paircode == null)
                        {
                            return;
                        }
                        if (pairingVm != null && symbolList != null && args.paircode.SequenceEqual(symbolList))
                        {
                            return; //no need to redisplay, it is updating itself
                        }
                        symbolList = args.paircode;
                        if (symbolList == null || symbolList.Length != 4)
                        {
                            menuChangerModel.Abort();
                            userInputEvent.Set();
                            return;
                        }

                        var initialized = pairingVm.IsConfigured;
                        pairingVm.SetDRCPairingArguments(args);
                        if (!initialized)
                        {
                            _plugin.generateDialogEvent(pairingVm);
                        }
                    }
                );
                var drcFinished = new EventHandler(
                    (object sender, EventArgs args) =>
                    {
                        userInputEvent.Set();
                    }
                );
                var drcNotNeeded = new EventHandler(
                    (object sender, EventArgs args) =>
                    {
                        userInputEvent.Set();
                    }
                );

                // These are subscribed before PairDRC, which receives the events' current
                // delegates.
                menuChangerModel.NeedsPairing += pairDrc;
                menuChangerModel.DonePairing += drcFinished;
                menuChangerModel.PairingNotRequired += drcNotNeeded;

                menuChangerModel.PairDRC();
                uiSuccess = waiterHelper(userInputEvent, _token);

                //close dialog
                if (pairingVm != null && pairingVm.IsConfigured)
                {
                    var closeDlg = new Action(() =>
                    {
                        pairingVm.DialogView.ViewClose();
                    });
                    // The dialog is closed asynchronously on the WPF dispatcher, and only for UI
                    // plugins; the handlers are detached right after, so later events no longer
                    // reach the dialog.
                    if (_deviceFound.plugin is IMugenUIPlugin)
                    {
                        Application.Current.Dispatcher.BeginInvoke(closeDlg);
                    }
                }
                menuChangerModel.NeedsPairing -= pairDrc;
                menuChangerModel.DonePairing -= drcFinished;
                menuChangerModel.PairingNotRequired -= drcNotNeeded;

                if (!uiSuccess || menuChangerModel.IsCancelled || aborted)
                {
                    // A user abort or wrapper cancellation throws so that the catch logs it; a
                    // token cancellation alone returns quietly and skips InstallWMC.
                    if (aborted || menuChangerModel.IsCancelled)
                    {
                        throw new OperationCanceledException();
                    }
                    else
                    {
                        return; //some error... dont want to call install WMC
                    }
                }
                menuChangerModel.InstallWMC();                                          // Do Update
                if (_token.IsCancellationRequested) return;
                menuChangerModel.ResetDevice();                                         // Blocks until done

                _succeeded = true;
                _deviceFound.status = Localization.WiiUPlugin_MenuChangerFinished;

                Logger.Instance.Log(_deviceFound.status, ErrorLevel.Info, true);
            }
            catch (Exception e)
            {
                // Unlike in the headless path, the exception leaves this method after the finally
                // has stopped the device and raised completion.
                installException = e;
                HardwareException hwEx = new HardwareException(e.Message, e);
                Logger.Instance.Log(hwEx, true);
                _deviceFound.status  = e.Message;
                throw e;        //Want to rethrow here in UI mode so that it bubbles up... log already occurs, status is done
            }
            finally
            {
                try
                {
                    if (_succeeded)
                    {
                        menuChangerModel.StopDevice(arguments: "-hostonly");    // Don't power off on success
                    }
                    else
                    {
                        menuChangerModel.StopDevice();                          // Do power off on failure
                    }
                }
                // Don't care if fails, its already in a fail state
                catch { }

                _running = false;

                if (_progress != null)
                {
                    _progress(this, new NDIHardwareUpdateProgressEventArgs(100, _deviceFound));
                }
                if (_completion != null)
                {
                    // Cancelled here also counts an abort made through either dialog.
                    _completion(this, new NDIHardwareUpdateCompletedEventArgs(_deviceFound, _token.IsCancellationRequested || menuChangerModel.IsCancelled, installException));
                }
            }
        }

        /// <summary>
        /// Waits in THREAD_TIMEOUT_MS slices and returns true once the event is signalled, or false
        /// as soon as the token is cancelled. The token is checked after each wait, so a signal
        /// that arrives together with a cancellation still returns false.
        /// </summary>
        private Boolean waiterHelper(AutoResetEvent eventToWait, CancellationToken token)
        {
            Boolean success = false;

            while (!success)
            {
                success = eventToWait.WaitOne(THREAD_TIMEOUT_MS);
                if (token.IsCancellationRequested)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps the dialog's localized First and Last labels; any other text, such as the bank
        /// number "2", means a user-selected bank.
        /// </summary>
        private static PreferredBank PreferredBankFromString(String value)
        {
            if (value == Localization.WiiUPlugin_First)
            {
                return PreferredBank.First;
            }
            else if (value == Localization.WiiUPlugin_Last)
            {
                return PreferredBank.Last;
            }
            else
            {
                return PreferredBank.UserSelected;
            }
        }

    }
}
