/*
 * Switches a Wii U dev kit into CAFE mode by running three steps in order: stop the device,
 * recover the SDK environment, then set the boot mode through cafex. Each step runs only if the
 * previous one returned 0. Progress is reported at 0, 2 and 50, then rises up to 99 as setbootmode
 * output is parsed. The device is stopped again whatever the outcome, and SetMionPs refreshes MION
 * state on success and on failure, but not on cancellation.
 */
using System;
using System.Diagnostics;
using Cyletec.NDI;
using Cyletec.NDI.Plugins.Shared;

namespace Cyletec.Mugen.WiiUMugenPlugin_Functions
{
    class Update_Cafe
    {
        /// <summary>
        /// Shared between UpdateCafeDevice and the update_progress callback, so that parsed
        /// setbootmode output moves forward from the last reported value.
        /// </summary>
        private int progress;

        /// <summary>
        /// The entry function for updating a dev kit in CAFE mode
        ///
        /// It performs a version check, boot mode change, then reports final success or failure.
        /// </summary>
        /// <param name="config">The UpdateConfiguration object containing details describing the DevKit and CAFE Context</param>
        public void UpdateCafeDevice(UpdateConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            if (String.IsNullOrEmpty(config.Root))
            {
                throw new ArgumentNullException("environmentRoot");
            }

            if (config.GlobalSettings == null)
            {
                throw new ArgumentNullException(nameof(config.GlobalSettings));
            }

            int retVal = 0;
            var wiiu = config.Device.Device as WiiUDevice;
            // The device must be a WiiUDevice with a name, because that name is placed into the
            // progress messages.
            if (wiiu == null || String.IsNullOrEmpty(wiiu.Name))
                throw new ArgumentException(Localization.WiiUPlugin_DeviceIsNotWiiU, "devicefound");

            Update_Util util = new Update_Util(config);
            try
            {
                progress = 0;
                util.ReportUpdateProgress(progress, String.Format(Localization.WiiUPlugin_StoppingDevice, wiiu.Name));
                // A nonzero return code does not throw here. It skips the remaining steps and is
                // turned into a failure after the finally block.
                retVal = util.CallCafeX($"stop", null, null);
                config.CancellationToken.ThrowIfCancellationRequested();

                if (retVal == 0)
                {
                    progress = 2;
                    util.ReportUpdateProgress(progress, Localization.WiiUPlugin_SDKPreparing);
                    retVal = util.recover(config.Root, config.OptimizeForSerializedUpdates);
                    config.CancellationToken.ThrowIfCancellationRequested();

                    if (retVal == 0)
                    {
                        progress = 50;
                        util.ReportUpdateProgress(progress, String.Format(Localization.WiiUPlugin_SDKUpdating, wiiu.Name));
                        // Only this step sends its output to update_progress, which maps it into
                        // the 50 to 99 range.
                        retVal = util.CallCafeX("setbootmode " + wiiu.bootmode_s, update_progress, null);
                        config.CancellationToken.ThrowIfCancellationRequested();
                        progress = 100;
                    }
                }

            }
            catch (OperationCanceledException)
            {
                // Cancellation is passed up unwrapped and skips SetMionPs, while the finally block
                // still stops the device.
                throw;
            }
            //catch DLL, Win32 and Assigned Exceptions
            catch (Exception ex)
            {
                util.SetMionPs(config.Root, wiiu);
                HardwareException wU_ex = new HardwareException(Localization.WiiUPlugin_DeviceUpdateFailed, ex);
                Logger.Instance.Log(wU_ex, true);
                throw wU_ex;
            }
            finally
            {
                try
                {
                    util.ReportUpdateProgress(progress, String.Format(Localization.WiiUPlugin_StoppingDevice, wiiu.Name));
                    // This stop runs on success, failure and cancellation alike, and its errors
                    // are swallowed so they cannot replace the outcome already decided.
                    util.CallCafeX("stop");
                }
                catch (Exception)
                {
                    //intentionally cast to a black hole for this function.
                    //If the device doesn't stop we can't do anything about it anymore
                }
            }

            if (retVal == 0)
            {
                // The version is read only after a successful update, so the device records the
                // SDK version of the root it was just switched to.
                wiiu.sdkver_s = PotentialVersions.FindSDKVersion(config.Root);

                util.SetMionPs(config.Root, wiiu);
                util.ReportUpdateProgress(100, Localization.WiiUPlugin_DeviceUpdateFinished);
            }
            else
            {
                util.SetMionPs(config.Root, wiiu);
                // Reports the expected SUCCEEDED code next to the actual one, with retVal cast to
                // a CAFEX_RC value.
                util.ReportUpdateProgress(100, String.Format(Localization.WiiUPlugin_ExpectingCafeXrc, Update_Util.CAFEX_RC_str(Update_Util.CAFEX_RC.SUCCEEDED), Update_Util.CAFEX_RC_str((Update_Util.CAFEX_RC)retVal)));
                HardwareException ex = new HardwareException(Localization.WiiUPlugin_DeviceUpdateFailed);
                Logger.Instance.Log(ex, true);
                throw ex;
            }
        }

        private int update_progress(DataReceivedEventArgs args)
        {
            // Null data, which is what arrives when the output stream closes, returns -4 and
            // leaves progress unchanged.
            if (args == null || args.Data == null)
                return -4;

            CafeUpdateProgressCalculator calculator = new CafeUpdateProgressCalculator();
            progress = calculator.CalculateProgress(args.Data, progress, 50, 99);
            return progress;
        }
    }
}
