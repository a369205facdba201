/*
 * Looks up the firmware and SDK versions of a discovered WiiU device on a BackgroundWorker.
 * FindVersions serves as a DoWork handler: it takes a DeviceFound as the worker argument and
 * resolves the matching WiiUDevice through Discover by IP string. It then wraps the version
 * strings in a WiiUVersion and delivers the DeviceVersion both through ReportProgress and as the
 * work result. Cancel stops the worker that FindVersions last ran on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Cyletec.Mugen.WiiUMugenPlugin_Functions
{
    /// <summary>
    /// Bundles a device with its progress and completion handlers.
    /// </summary>
    internal class VersionsQueueItem
    {
        public DeviceFound device { get; set; }
        public ProgressChangedEventHandler progress { get; set; }
        public RunWorkerCompletedEventHandler completion { get; set; }
        public VersionsQueueItem(DeviceFound device, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler completion)
        {
            this.device = device;
            this.progress = progress;
            this.completion = completion;
        }
    }

    internal class Versions
    {
        private BackgroundWorker worker;
        private Queue<VersionsQueueItem> queue = new Queue<VersionsQueueItem>();
        private object locker = new object();
        private Discover discover;

        public Versions(Discover discover, int numthreads = 1)
        {
            if (discover == null) { throw new ArgumentNullException("discover"); }
            this.discover = discover;
        }

        public void FindVersions(object sender, DoWorkEventArgs e)
        {
            // The worker is kept in a field so that Cancel can reach it later.
            worker = sender as BackgroundWorker;
            if (worker == null)
            {
                e.Cancel = true;
                return;
            }
            try
            {
                // Here worker does its job.  Worker routinely checks worker.CancellationPending for a cancel
                DeviceFound device = e.Argument as DeviceFound;
                WiiUDevice wiiu = device.Device as WiiUDevice;
                if (device == null || wiiu == null)
                {
                    throw new ArgumentNullException("device");
                }
                WiiUDevice real = null;
                try
                {
                    // A malformed address surfaces as FormatException and is rethrown as
                    // ArgumentException naming the device.
                    real = discover[wiiu.ipaddr_s];
                }
                catch (FormatException ex)
                {
                    throw new ArgumentException(Localization.WiiUPlugin_InvalidIPAddress, "device", ex);
                }
                // A device without a firmware version is treated the same as one never discovered.
                if (real == null || real.fwver_s == null)
                {
                    // device is not known (either not there or not discovered)
                    throw new ArgumentException(Localization.WiiUPlugin_DeviceNotDiscovered, "device");
                }
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // A missing SDK version is replaced by localized error text, so CafeVersion always
                // receives a string.
                String cafever = real.sdkver_s;
                if (cafever == null)
                {
                    cafever = Localization.WiiUPlugin_MionPSError;
                }
                WiiUVersion v = new WiiUVersion();
                v.mionver = new MionVersion(real.fwver_s);
                v.cafever = new CafeVersion(cafever);

                DeviceVersion results = new DeviceVersion(device, v);

                // ReportProgress throws InvalidOperationException unless the worker has
                // WorkerReportsProgress set.
                worker.ReportProgress(100, results);

                // A cancel requested after reporting still marks the run cancelled, though Result
                // is assigned anyway.
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                }
                e.Result = results;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Cancels the worker most recently passed to FindVersions, whatever device is given.
        /// Before the first FindVersions call it does nothing.
        /// </summary>
        public void Cancel(DeviceFound device)
        {
            if (worker != null) { try { worker.CancelAsync(); } catch (NullReferenceException) { } }
        }
    }
}
