/*
 * Updates a host bridge's firmware by running an external command-line tool, and finds switch
 * devices either by a network broadcast or over USB. Update locates the firmware directory, the
 * first firmware image in it and the tool under the given SDK root, then starts the tool against
 * the device's location. It forwards every output line as progress and allows one retry before it
 * fails. USB discovery first asks an SDK tool for its available targets, then falls back to a WMI
 * device query on Windows, and turns each result's property bag into an NXEDEV. NXSDEV reads its
 * name and serial from fixed offsets in a bridge reply packet.
 */
using Cyletec.Mugen;
using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Plugins.Shared;
using Cyletec.NDI.Plugins.Switch;
using Cyletec.NDI.Plugins.Switch.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Cyletec.NDI.Plugins.NX
{    
    // <summary>
    // Class handling the Hostbridge firmware updates
    // </summary>
    public static class HostBridgeFirmware
    {
        private const string UpdateHostBridgeExe = "UpdateHostBridge.exe";
        /// <summary>
        /// Matched against the end of each file path with a case-sensitive comparison, so a file
        /// ending in ".NHF" is not picked up.
        /// </summary>
        private const string HostBridgeFirmwareExtension = ".nhf";
        /// <summary>
        /// Name of the environment variable whose value on entry to Update is written back in the
        /// finally block, however the method exits.
        /// </summary>
        private const string NSDKROOT_ENVVAR = "CYLETEC_SDK_ROOT";

        /// <summary>
        /// Update the hostbridge firmware of the specified device.
        /// <param name="sdkRoot">The SDK root.</param>
        /// <param name="device">The device to update.</param>
        /// <param name="version">The version of the firmware.</param>
        /// <param name="cancellationToken">A cancellation token to oversee the operation.</param>
        /// <param name="progress">A delegate to deal with any progress result to pass upwards.</param>
        public static void Update(string sdkRoot, DeviceFound device, string version, System.Threading.CancellationToken cancellationToken, NDIHardwareUpdateProgressEventHandler progress)
        {
            // Read before anything else so the finally block can restore it even if locating the
            // firmware or the tool throws.
            var originalSdkRoot = Environment.GetEnvironmentVariable(NSDKROOT_ENVVAR);
            try
            {
                // All three lookups throw HardwareException when their target is missing, so the
                // tool is never started with a bad path.
                string firmwareVersionDirectory = GetFirmwareDirectory(sdkRoot, version);
                string firmwareFile = GetFirmwareFile(firmwareVersionDirectory);
                string updateHostBridgeExe = GetUpdateHostBridgeExePath(sdkRoot);

                var arguments = new List<string>
                {
                    "update",
                    "--target",
                    device.Device.Location,
                    "--image",
                    firmwareFile,
                    "--waitboot",
                    "--verbose"
                };

                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = updateHostBridgeExe,
                    Arguments = string.Join(" ", arguments.Select(TargetFirmware.QuoteArgument)),
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };

                // Two attempts in total: a failed first run (nonzero exit) drops this to 1 and the
                // loop runs again, and a second failure drops it to 0, which is what triggers the
                // exception below.
                var numTries = 2;
                while (numTries > 0)
                {
                    // A fresh Process is built for each attempt from the same start info, and the
                    // using block disposes it before any retry.
                    using (Process process = new Process { StartInfo = processStartInfo })
                    {
                        DataReceivedEventHandler dataReceivedEventHandler = (object s, DataReceivedEventArgs e) =>
                        {
                            // Every stdout and stderr line is reported with a percentage of 0, and
                            // only the tool's text changes between reports.
                            progress?.Invoke(device, new NDIHardwareUpdateProgressEventArgs(0, e.Data, device));
                        };
                        process.OutputDataReceived += dataReceivedEventHandler;
                        process.ErrorDataReceived += dataReceivedEventHandler;

                        process.Start();

                        // Asynchronous reading must begin after Start; with both streams
                        // redirected and left unread, a chatty tool could block on a full pipe.
                        process.BeginOutputReadLine();
                        process.BeginErrorReadLine();

                        process.WaitForExit(cancellationToken);

                        // Handlers are detached once the wait returns so no late output lines are
                        // raised after this attempt has been judged.
                        process.OutputDataReceived -= dataReceivedEventHandler;
                        process.ErrorDataReceived -= dataReceivedEventHandler;
                        if (process.ExitCode != 0)
                        {
                            --numTries;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                if (numTries == 0)
                {
                    throw new HardwareException("UpdateHostBridge failed.");
                }
                // Reached only after a zero exit code. Reports 30 with no text to mark the tool
                // step as finished.
                progress?.Invoke(device, new NDIHardwareUpdateProgressEventArgs(30, string.Empty, device));
            }
            finally
            {
                Environment.SetEnvironmentVariable(NSDKROOT_ENVVAR, originalSdkRoot);
            }
        }

        /// <summary>
        /// Gets the update hostbridge exe.
        /// <param name="sdkRoot">The SDK root.</param>
        /// </summary>
        private static string GetUpdateHostBridgeExePath(string sdkRoot)
        {
            // Expected at <sdkRoot>\Tools\CommandLineTools\UpdateHostBridge.exe.
            string updateHostBridgeExePath = System.IO.Path.Combine(sdkRoot, "Tools", "CommandLineTools", UpdateHostBridgeExe);
            if (!System.IO.File.Exists(updateHostBridgeExePath))
            {
                throw new HardwareException("UpdateHostBridge.exe not found.");
            }
            return updateHostBridgeExePath;
        }

        /// <summary>
        /// Gets the firmware file.
        /// <param name="firmwareDirectory">The directory containing the firmware.</param>
        /// </summary>
        private static string GetFirmwareFile(string firmwareDirectory)
        {
            string firmwareFile = string.Empty;
            // Takes the first matching file in enumeration order. If the directory holds several
            // .nhf files, which one wins depends on the file system's order.
            foreach (var file in Directory.EnumerateFiles(firmwareDirectory))
            {
                // Compares the last four characters of the full path. Paths always include the
                // directory, so they are never shorter than the extension.
                if (file.Substring(file.Length - HostBridgeFirmwareExtension.Length) == HostBridgeFirmwareExtension)
                {
                    firmwareFile = file;
                    break;
                }
            }

            if (string.IsNullOrEmpty(firmwareFile))
            {
                throw new HardwareException("Hostbridge firmware file not found.");
            }
            return firmwareFile;
        }

        /// <summary>
        /// Gets the firmware directory.
        /// <param name="sdkRoot">The SDK Root to examine.</param>
        /// <param name="version">The version of the firmware were looking for.</param>
        /// </summary>
        private static string GetFirmwareDirectory(string sdkRoot, string version)
        {
            // For sdkRoot "C:\sdk" and version "1.2" this gives
            // "C:\sdk\Resources\Firmwares\NX\1.2".
            string firmwareVersionDirectory = System.IO.Path.Combine(sdkRoot, @"Resources\Firmwares\NX", version);
            string firmwareVersionDir = System.IO.Path.Combine(sdkRoot, @"Resources\Firmwares\NX");
            string firmwareVersionFile = System.IO.Path.Combine(firmwareVersionDir, @"FirmwareVersion.txt");
            // A FirmwareVersion.txt in the NX folder overrides the version argument: the NX folder
            // itself is returned, and the versioned subdirectory is never checked.
            if (System.IO.File.Exists(firmwareVersionFile))
            {
                return firmwareVersionDir;
            }
            if (!FileSystemUtils.DirectoryExists(firmwareVersionDirectory))
            {
                throw new HardwareException("Firmware directory not found.");
            }
            return firmwareVersionDirectory;
        }
    }



    public class NXDiscover : BridgeDiscover<NXSDEV>
    {
        public override string BroadcastKeyword
        {
            // Sent as the broadcast keyword with a trailing NUL character included in the string.
            get { return "HOTBRIDGE_NETWORK_BOARD\0"; }
        }

        public override Guid PlatformId
        {
            get { return NXPlugin.PlatformId; }
        }

    }

    public class NXUSBDiscover
    {
        public Guid PlatformId { get { return NXPlugin.PlatformId; } }

        /// <summary>
        /// Results are appended to the caller's list. The tool-based lookup runs only when the
        /// selector names an SDK root, and the WMI lookup runs only if that found nothing.
        /// </summary>
        public void FindDevices(NDIHardwareDiscoverProgressEventHandler progressHandler, IList<DeviceFound> devices, DeviceSelector selector)
        {
            bool edevFound = false;
            // Captures edevFound so that either source setting it suppresses the fallback and
            // enables the progress report.
            Action<EDEVInfo> collect = (EDEVInfo edev) =>
            {
                edevFound = true;
                var device = new NXEDEV();
                device.SetProperties(edev.Properties);
                // USB devices get a null second argument, unlike network devices, which carry an
                // endpoint through BridgeDiscover.
                devices.Add(new DeviceFound(PlatformId, null, device, selector));
            };
            if (selector != null &&
                !string.IsNullOrEmpty(selector.root))
            {
                GetEDEVsFromInitializeEDEV(selector).ForEach((EDEVInfo edev) =>
                {
                    collect(edev);
                });
            }
            if (!edevFound && Environment.OSVersion.Platform == PlatformID.Win32NT) // WMI is Windows only
            {
                GetEDEVsFromWin32_PnPEntity().ForEach((EDEVInfo edev) =>
                {
                    collect(edev);
                });
            }
            // A progress value of 10 is reported only when at least one device was added, and it
            // carries the whole list, including devices the caller had already put in it.
            if (edevFound && progressHandler != null)
            {
                progressHandler(this, new NDIHardwareDiscoverProgressEventArgs(10, devices));
            }
        }

        private List<EDEVInfo> GetEDEVsFromInitializeEDEV(DeviceSelector selector)
        {
            List<EDEVInfo> ret = new List<EDEVInfo>();
            try
            {
                string getTargetList = NXPlugin.RunExternalTools(NXPlugin.GetInitializePathForUSBDevice(selector.root, ""), "--list-available-targets", 20u, null);
                if (!string.IsNullOrEmpty(getTargetList))
                {
                    // Each non-empty output line becomes one device whose only property is "name".
                    // With no "deviceid", such devices end up with an empty Serial.
                    foreach (var target in getTargetList.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        Dictionary<string, object> properties = new Dictionary<string, object>();
                        properties["name"] = target;
                        ret.Add(new EDEVInfo() { Properties = properties });
                    }
                }
            }
            catch { }

            return ret;
        }

        private List<EDEVInfo> GetEDEVsFromWin32_PnPEntity()
        {
            // Queries every Plug and Play entity on the local machine, then filters in code rather
            // than in the WQL query.
            var scope = new System.Management.ManagementScope(@"\\" + Environment.MachineName + @"\root\CIMV2");
            var query = new System.Management.SelectQuery("SELECT * FROM Win32_PnPEntity");
            var searcher = new System.Management.ManagementObjectSearcher(scope, query);
            var collection = searcher.Get();
            List<EDEVInfo> edevs = new List<EDEVInfo>();
            foreach (System.Management.ManagementObject device in collection)
            {
                object manufacturer = device.Properties["Manufacturer"]?.Value;
                // Exact, case-sensitive match on the Manufacturer value. Entities without one are
                // skipped.
                if (manufacturer == null || manufacturer.ToString() != "Cyletec") { continue; }
                var properties = new Dictionary<string, object>();
                foreach (System.Management.PropertyData property in device.Properties)
                {
                    if (property == null || property.Name == null) { continue; }
                    // Lower-casing WMI names such as "Name" and "DeviceID" gives the "name" and
                    // "deviceid" keys that NXEDEV.SetProperties reads.
                    string key = property.Name.ToLowerInvariant();
                    properties[key] = property.Value;
                }
                // Devices with any property value containing "cyletec 3ds", in any case, are
                // skipped.
                if (properties.Values.Any((object v) => v != null && v.ToString().ToLowerInvariant().Contains("cyletec 3ds"))) continue;
                edevs.Add(new EDEVInfo() { Properties = properties });
            }
            return edevs;
        }
    }

    /// <summary>
    /// Property bag passed from the discovery sources to NXEDEV.SetProperties.
    /// </summary>
    public class EDEVInfo
    {
        public Dictionary<string, object> Properties
        {
            get;
            set;
        }
    }

    public class NXSDEV : BridgeDevice, INXDevice
    {
        public override bool TryParseDeviceInformation(IPAddress endPoint, byte[] byteArray)
        {
            try
            {
                // Host name length is the byte at offset 7, and the name text starts at offset 16.
                Name = Encoding.ASCII.GetString(byteArray, 16, byteArray[7]); // Host name.
                ipaddr = endPoint;

                // Serial is a fixed 20-byte field at offset 239 with NUL padding removed, so the
                // packet must be at least 259 bytes long.
                Serial = Encoding.UTF8.GetString(byteArray, 239, 20).Replace("\0", string.Empty);


                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log("Failure parsing NX device information bytes from bridge.", ErrorLevel.Error);
                Logger.Instance.Log(ex);
            }
            return false;
        }

        public override string Type { get; } = "Cyletec Switch";
    }

    public class NXEDEV : IDevice, INXDevice
    {
        public void SetProperties(IDictionary<string, object> properties)
        {
            // The "name" key is required. Both discovery sources always supply it, directly or
            // through lower-cased WMI names.
            Name = properties["name"].ToString();
            // A missing or null "deviceid" yields an empty serial.
            Serial = GetSerialFromDeviceId(properties.TryGetValue("deviceid", out object deviceId) ? deviceId?.ToString() : null);
            // Keeps the caller's dictionary itself, not a copy.
            Properties = properties;
        }

        private static string GetSerialFromDeviceId(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
                return string.Empty;
            // Returns the text after the last backslash. For "USB\VID_1234&PID_5678\ABC123" this
            // gives "ABC123". An ID with no backslash, or one that ends in a backslash, gives an
            // empty string.
            var lastSlashIndex = deviceId.LastIndexOf('\\');
            if (lastSlashIndex != -1)
            {
                return deviceId.Substring(lastSlashIndex + 1);
            }
            return string.Empty;
        }

        public string Name { get; set; }

        public string Serial { get; set; }

        public IDictionary<string, object> Properties {get; private set;}

        /// <summary>
        /// Fixed for every USB-found device, and used as the --target argument when
        /// HostBridgeFirmware.Update runs on it.
        /// </summary>
        public string Location { get; } = "USB";
        public string Type { get; } = "Cyletec Switch";
    }
}
