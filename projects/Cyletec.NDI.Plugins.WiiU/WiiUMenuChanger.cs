/*
 * Wraps an Update_MenuChanger in a fixed ten-step sequence that installs a menu changer image on
 * one Wii U devkit, reporting each step through StepDescription and StepDescriptionUpdated.
 * Callers run StopDevice, PrepareDevice and SetBootMode, then choose a bank with the bank helpers
 * and SetBankNumber, then run UploadWumad, FindUpload, SetRegion, PairDRC, InstallWMC and
 * ResetDevice. The bank lists read from the device are cached in hddBankList and hddFreeList and
 * shared by the bank helpers. banknum and update_path carry state from earlier steps into later
 * ones, which throw if those steps were skipped.
 */
using Cyletec.Mugen.WiiUMugenPlugin_Functions;
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    public class WiiUMenuChanger
    {
        public event PairDRCEventHandler NeedsPairing;
        public event EventHandler DonePairing;
        public event EventHandler PairingNotRequired;
        public event StepDescriptionEventHandler StepDescriptionUpdated;
        public event EventHandler InstallationFinished;

        private const Int32 NUMSTEPS = 10;
        private String update_path;
        /// <summary>
        /// -1 means no bank has been chosen yet; UploadWumad, FindUpload, InstallWMC and
        /// ResetDevice throw InvalidOperationException until SetBankNumber stores a value of 0 or
        /// more.
        /// </summary>
        private Int32 banknum = -1;

        /// <summary>
        /// Holds the last text built by setdescription, such as "Stopping Device, (step 1 of 10)".
        /// </summary>
        public String StepDescription = "Updating Hardware";
        Update_MenuChanger menuchanger;
        Discover discover;
        WiiUDevice device;
        WiiUMenuVersion wumad;

        WiiUMugenPlugin.GlobalConfigurationSettings _globalSettings = null;

        /// <summary>
        /// Both lists stay null until ReadHDDBanks copies them from menuchanger; the bank helpers
        /// test for null to decide whether to read the device.
        /// </summary>
        List<Int32> hddBankList = null;
        List<Int32> hddFreeList = null;

        Boolean _singleDevKit   = false;
        List<String> currentRegionList = null;

        public WiiUMenuChanger(WiiUMugenPlugin plugin, WiiUMenuVersion wumad, UpdateConfiguration config)
        {
            // Later steps use both the root and wumad paths, so a version with either one missing
            // is rejected here.
            if (wumad == null || wumad.root == null || wumad.wumad == null)
            {
                throw new ArgumentNullException("wumad");
            }
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            if (config.GlobalSettings == null)
            {
                throw new ArgumentNullException("config.GlobalSettings");
            }
            this._globalSettings    = config.GlobalSettings;
            this.discover           = new Discover();
            this.menuchanger        = new Update_MenuChanger(plugin, config);
            // The as cast yields null when the found device is not a WiiUDevice, and the check
            // below turns that into an ArgumentException.
            this.device         = config.Device.Device                  as WiiUDevice;
            this.wumad          = wumad;

            if (this.device == null || String.IsNullOrEmpty(device.Name))
            {
                throw new ArgumentException(Localization.WiiUPlugin_DeviceIsNotWiiU, "devicefound");
            }

            // The device must already be known to a fresh Discover instance under its IP address
            // string; otherwise construction fails with a HardwareException.
            if (this.discover[device.ipaddr_s] == null)
            {
                throw new HardwareException(Localization.WiiUPlugin_DeviceNotDiscovered);
            }

            this.IsCancelled = false;

            this._singleDevKit  = config.OptimizeForSerializedUpdates;
        }

        /// <summary>
        /// Has the user cancelled this update
        /// </summary>
        public Boolean IsCancelled
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns true if the indicated bank is in use
        /// </summary>
        /// <param name="bank"></param>
        /// <returns></returns>
        public Boolean IsBankInUse(Int32 bank)
        {
            // Reads the bank lists lazily on first use.
            if (hddFreeList == null)
            {
                ReadHDDBanks(true);
            }
            // With no free banks every bank counts as in use, even a number that is absent from
            // the bank list.
            if (hddFreeList.Count == 0)
            {
                //no banks free
                return true;
            }
            return !hddFreeList.Contains(bank);
        }

        /// <summary>
        /// returns true if the bank selected by the user is in use
        /// </summary>
        public Boolean IsBankSelectedInUse
        {
            get;
            set;
        }

        public void StopDevice(String arguments = null)     // Provide -hostonly to keep power within the PC
        {
            setdescription(1, "Stopping Device");
            menuchanger.cafestop(wumad.root, arguments);
        }

        public void PrepareDevice()
        {
            setdescription(2, "Preparing Device");
            menuchanger.prepare_device(wumad.root, _singleDevKit);
        }

        public void SetBootMode(IMugenPlugin plugin)                            // This step does the actual rebooting
        {
            setdescription(3, "Flashing Device");
            menuchanger.setbootmode(wumad.root);
            discover.RefreshDevice(device);
        }

        public void ReadHDDBanks(Boolean forceRefresh = true)
        {
            // forceRefresh defaults to true, so a call without an argument always queries the
            // device; the cached lists are reused only when false is passed and the bank list is
            // non-empty.
            if (forceRefresh || hddBankList == null || hddBankList.Count == 0)
            {
                menuchanger.ReadHDDBankInfo(device);
                hddBankList = menuchanger.HDDBanks;
                hddFreeList = menuchanger.HDDFree;
            }

            // An empty bank list is an error even after a fresh read, so callers may index
            // hddBankList once this returns.
            if (hddBankList.Count == 0)
            {
                throw new HardwareException(Localization.WiiUPlugin_UnableToReadDeviceBankList);
            }
        }

        public Int32 GetFreeBank()
        {
            setdescription(4, "Selecting HDD bank");
            if (hddFreeList == null)
            {
                ReadHDDBanks(true);
            }
            // Returns the first entry of the free list, or -1 when no bank is free; for example, a
            // free list of [2, 3] gives 2.
            if (hddFreeList.Count == 0)
            {
                return -1;
            }
            return hddFreeList[0];
        }

        public Int32 GetMaxBank()
        {
            setdescription(4, "Selecting HDD bank");

            if (hddBankList == null || hddBankList.Count == 0)
            {
                ReadHDDBanks(true);
            }
            // The maximum is taken as the last entry in the order the device reported it, so [0,
            // 1, 2] gives 2.
            return hddBankList[hddBankList.Count - 1];
        }

        //bank should be from 'hddBanks' from when device was rebooted into mugen
        public void SetBankNumber(Int32 bank)
        {
            // Any value from 0 to the last bank passes, even one that is not in the list; with
            // banks [0, 1, 2], 3 throws and 2 is accepted. GetMaxBank may read the device, and it
            // also reports step 4.
            if (bank < 0 || bank > GetMaxBank())
            {
                throw new ArgumentOutOfRangeException("bank");
            }
            setBankInUseOrFree(bank);
            setdescription(4, "Selecting HDD bank");
            banknum = bank;
        }

        private void setBankInUseOrFree(Int32 bank)
        {
            if (hddFreeList == null)
            {
                ReadHDDBanks(true);
            }
            // IsBankSelectedInUse becomes true when the bank is missing from the free list; for
            // example, bank 1 with a free list of [2] is in use.
            IsBankSelectedInUse = !hddFreeList.Contains(bank);
        }

        public void SetBankNumber(String bank)
        {
            // An empty string leaves banknum unchanged, so later steps still throw if no bank was
            // set earlier; a non-numeric string makes Int32.Parse throw FormatException.
            if (String.IsNullOrEmpty(bank))
            {
                return;
            }
            SetBankNumber(Int32.Parse(bank));
        }

        public void UploadWumad()                                               // Provide a Wii U Menu Dev Kit (.wumad) file
        {
            if (banknum < 0)
            {
                throw new InvalidOperationException(Localization.WiiUPlugin_DeviceBankNowConfigured);
            }
            setdescription(5, "Uploading Menu Changer");
            menuchanger.uploadimg(device, wumad, banknum);
        }

        public void FindUpload()
        {
            if (banknum < 0)
            {
                throw new InvalidOperationException(Localization.WiiUPlugin_DeviceBankNowConfigured);
            }
            setdescription(6, "Verifying Upload");
            // InstallWMC needs the path found here and throws if it is empty.
            update_path = menuchanger.find_update(wumad.root, banknum);
        }

        private List<String> retrieveRegionList()
        {
            if (currentRegionList == null || currentRegionList.Count == 0)
            {
                // A region's position in this list is the region number sent to the device: Japan
                // is 0, USA is 1 and Europe is 2.
                currentRegionList = new List<String>(new String[] { "Japan", "USA", "Europe"});
            }
            return currentRegionList;
        }

        public List<String> GetRegionList()                                     // Valid inputs to the setregion function below
        {
            return retrieveRegionList();
        }

        public List<String> GetBankList()
        {
            if (hddBankList == null || hddBankList.Count == 0)
            {
                ReadHDDBanks();
            }
            // Bank numbers are returned as strings; ReadHDDBanks runs with its default argument,
            // so an empty cache triggers a fresh device read.
            return hddBankList.ConvertAll(i => i.ToString());
        }

        public void SetRegion(String region)
        {
            if (String.IsNullOrEmpty(region))
            {
                throw new ArgumentOutOfRangeException("region");
            }
            // Matching is exact and case-sensitive, so "USA" maps to 1 while "usa" throws
            // ArgumentOutOfRangeException.
            Int32 regionNum = retrieveRegionList().FindIndex(s => s.Equals(region, StringComparison.InvariantCulture));

            if (regionNum == -1)
            {
                throw new ArgumentOutOfRangeException("region");
            }

            setdescription(7, "Setting region");
            menuchanger.setregion(wumad.root, regionNum);
        }

        public void PairDRC()                                                   // Provide a pairing callback to display the 4-symbol pairing code on the Wii U 
        {                                                                       // Also called "Display Remote Control" at times, this is essentially the 'gamepad'
            setdescription(8, "Pairing Gamepad");
            // The three events are passed as their current delegate values, so handlers must be
            // subscribed before this call for pairdrc to invoke them; an event with no subscribers
            // is passed as null.
            menuchanger.pairdrc(wumad.root, NeedsPairing, PairingNotRequired, DonePairing);
        }

        public void InstallWMC()                                                // Now ready to update
        {
            if (banknum < 0)
            {
                throw new InvalidOperationException(Localization.WiiUPlugin_DeviceBankNowConfigured);
            }
            if (String.IsNullOrEmpty(update_path))
            {
                throw new InvalidOperationException(Localization.WiiUPlugin_UnableToFindUploadedWumad);
            }
            setdescription(9, "Installing Menu Changer");

            // Both these are used to compare the update.wumad to the plugin.wumad bits for compatibility during the install... not actually a "comparison"
            menuchanger.do_update(wumad, update_path, banknum);
        }

        public void ResetDevice()                                               // Takes the devkit out of flash mode
        {
            if (banknum < 0)
            {
                throw new InvalidOperationException(Localization.WiiUPlugin_DeviceBankNowConfigured);
            }
            setdescription(NUMSTEPS, "Resetting device");
            // InstallationFinished is raised only after this wait returns without throwing.
            menuchanger.wait_for_final_reset(device, wumad.root, banknum);

            if (InstallationFinished != null)
            {
                InstallationFinished(this, new EventArgs());
            }
        }

        //This is how user cancellation is handled
        public void Abort()
        {
            // This only forwards the abort and sets the flag; callers check IsCancelled to stop
            // the sequence.
            menuchanger.Abort();
            this.IsCancelled = true;
        }

        private String setdescription(Int32 stepnum, String message)
        {
            // The step number and total go into the text, so step 5 gives "Uploading Menu Changer,
            // (step 5 of 10)"; the event is raised synchronously on the calling thread.
            StepDescription = String.Format("{0}, (step {1} of {2})", message, stepnum, NUMSTEPS);
            if (StepDescriptionUpdated != null)
            {
                StepDescriptionUpdated(this, new StepDescriptionEventArgs(StepDescription));
            }
            return StepDescription;
        }

        #region Boilerplate
        public delegate void PairDRCEventHandler(Object sender, PairDRCEventArgs args);
        public delegate void StepDescriptionEventHandler(Object sender, StepDescriptionEventArgs args);
        #endregion
    }

    #region EventArgs
    public class PairDRCEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the pairing code symbols; the model code treats any count other than four as
        /// invalid.
        /// </summary>
        public Int32[] paircode;

        public PairDRCEventArgs(Int32[] paircode)
        {
            this.paircode = paircode;
        }
    }

    public class StepDescriptionEventArgs : EventArgs
    {
        public String stepdescription;

        public StepDescriptionEventArgs(String stepdescription)
        {
            this.stepdescription = stepdescription;
        }
    }
    #endregion
}
