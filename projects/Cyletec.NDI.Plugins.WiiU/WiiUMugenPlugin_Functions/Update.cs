using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Cyletec.Mugen.WiiUMugenPlugin_Functions
{
    public class UpdateConfiguration
    {

        /// <summary>
        /// This is the version (either CAFE, MION or WiiUMenu) we are going to update the device with
        /// </summary>
        public DevicePotentialVersion UpdateVersion { get; set; }

        /// <summary>
        /// The WiiU Plugin settings. Set on D3 start and any time the user deems fit.
        ///
        /// This is a reference due to the things that wish to get these updated.
        /// </summary>
        public WiiUMugenPlugin.GlobalConfigurationSettings GlobalSettings { get; set; }

        /// <summary>
        /// This is the event handler for progress updates
        /// </summary>
        public NDIHardwareUpdateProgressEventHandler ProgressHandler { get; set; }

        /// <summary>
        /// This is the event handler for when the device completes the update process.
        /// </summary>
        public NDIHardwareUpdateCompletedEventHandler CompletionHandler { get; set; }

        /// <summary>
        /// This is the CancellationToken that is used to check if we should abort this Device Updater.
        /// It should always be checked in the update function after the heavy operations are completed.
        /// </summary>
        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// This is the device that is being updated. It contains the DeviceFound structure as well as the WiiU Device structure.
        /// </summary>
        public DeviceFound Device { get; set; }

        /// <summary>
        /// This flag is used to indicate if we are modifying global settings that would affect other development kits.
        /// For example - when 'false', the MION has MAC address randomization set.  Therefore, when it's 'true', there 
        /// exists a low chance of grabbing another dev kit and overwriting the global settings of that kit. 
        ///
        /// When this is 'true', we opt to block other updates from occurring. This may increase overall update time, so it's
        /// advised that this variable be 'false' for CI purposes.
        /// </summary>
        public bool OptimizeForSerializedUpdates { get; set; }

        /// <summary>
        /// Get the WiiU device and inner object WiiU
        /// </summary>
        public WiiUDevice WiiU
        {
            get
            {
                if (Device != null)
                {
                    return Device.Device as WiiUDevice;
                }

                return null;
            }
        }

        /// <summary>
        /// Same storage as OptimizeForSerializedUpdates; setting one changes the other.
        /// </summary>
        public bool SingleDevKit 
        {
            get => OptimizeForSerializedUpdates;
            set { OptimizeForSerializedUpdates = value; }
        }

        public String Root
        {
            get
            {
                if (UpdateVersion != null)
                    return UpdateVersion.environment.Root;
                else return null;
            }
        }

        public IDictionary<String, String> SessionVariables { get; set; }
    }

    class Update
    {
        /// <summary>
        /// Holds the devices currently being updated so the same device object cannot be updated
        /// twice at once; all access goes through lock.
        /// </summary>
        static volatile List<WiiUDevice> updating = new List<WiiUDevice>();

        public Update()
        {

        }

        /// <summary>
        /// The main executor to install the CAFE or MION versions to a dev kit
        /// </summary>
        /// <param name="config">The UpdateConfiguration object to update a Dev Kit</param>
        /// <exception cref="ArgumentNullException">Thrown if the config parameter or the device member in it is null</exception>
        public void PerformUpdate(UpdateConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            Exception exception = null;

            // Cancellation is checked before any validation, so a cancelled request throws even
            // when the config is incomplete.
            config.CancellationToken.ThrowIfCancellationRequested();
            if (config.Device == null || !(config.Device.Device is WiiUDevice))
            {
                throw new ArgumentNullException(nameof(config.Device));
            }

            if (config.UpdateVersion == null)
            {
                throw new ArgumentNullException(nameof(config.UpdateVersion));
            }

            WiiUDevice device = (WiiUDevice)config.Device.Device;
            lock (updating)
            {
                // A duplicate request returns silently, without raising the progress or completion
                // handlers.
                if (updating.Contains(device))
                {
                    // there's a race somewhere.  We're receiving the same object on different threads.
                    return;
                }
                updating.Add(device);
            }

            try
            {
                if (config.UpdateVersion.version.GetType() == typeof(MionVersion))
                {
                    Update_MION mionUpdater = new Update_MION();
                    mionUpdater.UpdateMionDevice(config);
                }
                else if (config.UpdateVersion.version.GetType() == typeof(CafeVersion))
                {
                    Update_Cafe cafeUpdater = new Update_Cafe();
                    cafeUpdater.UpdateCafeDevice(config);
                }
                else if (config.UpdateVersion.version.GetType() == typeof(WiiUMenuVersion))
                {
                    var version = config.UpdateVersion.version as WiiUMenuVersion;
                    // An empty wumad file means nothing was selected, so the menu update is
                    // skipped and still counts as success.
                    if (version != null && new FileInfo(version.wumad).Length > 0) //if we actually have a selection)
                    {
                        WiiUMenuChangerModel model = new WiiUMenuChangerModel(version, config);
                        model.InstallMenuChanger(); //update the wiiu menu with changes
                    }

                }
                else
                {
                    throw new HardwareException(Localization.WiiUPlugin_InvalidVersionProvided);
                }
            }
            catch (OperationCanceledException ex) //just rethrow this as its not a true error
            {
                // Rethrowing here keeps cancellation out of the status, log and error report
                // below; "throw ex" resets the stack trace.
                throw ex;
            }
            catch (Exception ex)
            {
                config.Device.status = ex.Message;                    
                config.ProgressHandler?.Invoke(this, new NDIHardwareUpdateProgressEventArgs(100, ex.Message, config.Device));
                Logger.Instance.Log(new HardwareException(ex.Message, ex), true);
                exception = ex;
                throw ex;
            }
            finally
            {
                // The device is released before the handlers run, so a completion handler can
                // start a new update for it.
                lock(updating)
                {
                    if (updating.Contains(device))
                    {
                        updating.Remove(device);
                    }
                }
                config.ProgressHandler?.Invoke(config.Device, new NDIHardwareUpdateProgressEventArgs(100, config.Device));
                // Runs on success, failure and cancellation; the exception is non-null only for
                // failures caught above.
                config.CompletionHandler?.Invoke(config.Device, new NDIHardwareUpdateCompletedEventArgs(config.Device, config.CancellationToken.IsCancellationRequested, exception));
            }
        }
    }
}
