/*
 * Updates a MION host bridge over HTTP by writing the newest firmware image and then the newest
 * FPGA image found in the host bridge tools folder. UpdateMionDevice picks each image with
 * GetLatestBinFiles, which reads versions from file names after their prefix. It hands each image
 * to UpdateMionBinary, which sends a fixed series of CGI requests: prepare, upload, apply, reset,
 * then poll until the device answers again. Every request goes through MionCgi, which posts a form
 * or multipart body built by make_multipart_data and multipart_add_files, and can match the reply
 * against a regex. Progress goes through the Update_Util instance that UpdateMionDevice creates,
 * so UpdateMionBinary relies on it being set first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen.WiiUMugenPlugin_Functions
{
    class Update_MION
    {
        /// <summary>
        /// Images are named prefix plus version plus ".bin", so "fw.1.2.3.bin" yields the version
        /// "1.2.3".
        /// </summary>
        public const string FirmwareFilePrefix = "fw.";

        /// <summary>
        /// These credentials are sent only with the three preparation requests in UpdateMionBinary.
        /// The upload, apply, reset and polling requests carry none.
        /// </summary>
        private const string MION_USER = "mion";
        private const string MION_PASSWORD = "<MION_PASSWORD>";

        /// <summary>
        /// Assigned anew by each UpdateMionDevice call and used for all progress reporting. It is
        /// null until the first call.
        /// </summary>
        private Update_Util utils;

        /// <summary>
        /// Chooses the upload and apply CGI names and the starting progress value in
        /// UpdateMionBinary.
        /// </summary>
        private enum MionBinaryType
        {
            Firmware,
            FPGA
        }

        public Update_MION()
        {
        }

        /// <summary>
        /// Finds the latest binary file with the specified prefix in the host bridge tools folder.
        /// </summary>
        /// <param name="prefix">The prefix of the binary file.</param>
        /// <returns>Returns the path to the latest binary file for the specified prefix, or null if none is found.</returns>
        public static string GetLatestBinFiles(string prefix)
        {
            // Holds the version suffix of the best file so far, not its path. The path is rebuilt
            // from prefix and version at the end.
            string newest = null;
            string location = Update_Util.mion_bridge_tools();

            if (prefix == null) { throw new ArgumentNullException("prefix"); }
            
            // Any exception in this block, such as an unreadable folder, is rethrown as
            // MugenException naming the prefix and folder. A missing tools folder is only logged,
            // and the method returns null.
            try
            {
                if (location == null)
                {
                    Logger.Instance.Log("HostBridge tools are not installed or not found", ErrorLevel.Error, true);
                    return null;
                }

                foreach(string f in Directory.GetFiles(location, "*.bin"))
                {
                    // The prefix match ignores case, and the version is cut off by prefix length.
                    // So "FW.2.0.bin" gives "2.0", and the returned path uses the caller's prefix
                    // casing.
                    if (Path.GetFileNameWithoutExtension(f).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        string ver = GetVersionFromFile(prefix, f);
                        if (newest == null)
                        {
                            newest = ver;
                        }
                        else
                        {
                            // Versions are compared as System.Version first, so "1.10" beats
                            // "1.9". A single number such as "20" fails to parse as Version, so
                            // whole-number comparison is used and "20" beats "9". If both parses
                            // throw, the current newest stays.
                            try
                            {
                                Version latest = new Version(newest);
                                Version next = new Version(ver);
                                if (next > latest) { newest = ver; }
                            }
                            catch
                            {
                                try
                                {
                                    long latest = long.Parse(newest);
                                    long next = long.Parse(ver);
                                    if (next > latest) { newest = ver; }
                                }
                                catch
                                {
                                    // the version cannot be compared, skip this file; another file may be newer.
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                throw new MugenException(string.Format(Localization.WiiUPlugin_ErrorLocatingFirmware, prefix, location));
            }
            // Null when the folder holds no .bin file starting with the prefix.
            if (newest == null) { return null; }
            // Example: prefix "fw." and version "1.2" give the full path of fw.1.2.bin in the
            // tools folder.
            return Path.GetFullPath(Path.Combine(location, prefix + newest) + ".bin");
        }

        /// <summary>
        /// Returns an empty string rather than null when no firmware image exists.
        /// </summary>
        public static string GetLatestVersion()
        {
            string latest = GetLatestBinFiles(FirmwareFilePrefix);
            if (!String.IsNullOrEmpty(latest))
            {
                return GetVersionFromFirmwareFile(latest);
            }
            return String.Empty;
        }

        public static string GetVersionFromFirmwareFile(string binFile)
        {
            return GetVersionFromFile(FirmwareFilePrefix, binFile);
        }

        /// <summary>
        /// Expects the file name to start with prefix. The first prefix.Length characters are
        /// dropped without being compared.
        /// </summary>
        public static string GetVersionFromFile(string prefix, string file)
        {
            return Path.GetFileNameWithoutExtension(file).Substring(prefix.Length);
        }

        /// <summary>
        /// True whenever Update_Util can locate the host bridge tools folder.
        /// </summary>
        public static bool HostBridgePresent()
        {
            return (Update_Util.mion_bridge_tools() != null);
        }

        /// <summary>
        /// Writes firmware first, then FPGA. Each image is optional and skipped when none is found.
        /// A false result from either step stops the update and returns false. Exceptions from
        /// UpdateMionBinary propagate. On success the device's stored firmware version is
        /// refreshed.
        /// </summary>
        public bool UpdateMionDevice(UpdateConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }
            if (config.GlobalSettings == null)
            {
                throw new ArgumentNullException("config.GlobalSettings");
            }

            WiiUDevice d = config.Device.Device as WiiUDevice;

            // Location is used as the device's IP address in every request, so a device without
            // one is rejected before anything is contacted.
            if (d == null || String.IsNullOrEmpty(d.Location)) { throw new ArgumentException(Localization.WiiUPlugin_DeviceIsNotWiiU, "devicefound"); }

            // Created per call so progress goes to this configuration. UpdateMionBinary reports
            // through it and needs it set.
            utils = new Update_Util(config);
            string filePath = GetLatestBinFiles(FirmwareFilePrefix);
            if (!String.IsNullOrEmpty(filePath))
            {
                utils.ReportUpdateProgress(0, String.Format(Localization.WiiUPlugin_UpdatingImage, "Firmware", d.Location));

                if (!UpdateMionBinary(filePath, d.Location, MionBinaryType.Firmware))
                {
                    utils.ReportUpdateProgress(100, string.Format(Localization.WiiUPlugin_HostbridgeUpdateFailed, d.Location));
                    return false;
                }
            }

            // Picks the version to store on success: the firmware file's version, or the device's
            // current value when no firmware image was found.
            string version = String.IsNullOrEmpty(filePath) ? d.fwver_s : GetVersionFromFirmwareFile(filePath);

            // The FPGA image uses prefix "fpga.", and its progress values start at 50 inside
            // UpdateMionBinary.
            filePath = GetLatestBinFiles("fpga.");
            if (!String.IsNullOrEmpty(filePath))
            {
                utils.ReportUpdateProgress(50, String.Format(Localization.WiiUPlugin_UpdatingImage, "FPGA", d.Location));

                if (!UpdateMionBinary(filePath, d.Location, MionBinaryType.FPGA))
                {
                    utils.ReportUpdateProgress(100, string.Format(Localization.WiiUPlugin_HostbridgeUpdateFailed, d.Location));
                    return false;
                }
            }


            // Reached only when every image found was written and the device answered after its
            // reset.
            utils.ReportUpdateProgress(100, String.Format(Localization.WiiUPlugin_HostbridgeUpdated, d.Location));

            // about the only device properties we'll see updated are firmware
            d.fwver_s = version;

            return true;
        }

        /// <summary>
        /// Make a multi-part data 
        /// </summary>
        /// <param name="boundary">Part boundary signature</param>
        /// <param name="fields">Array of non-file field per boundary.</param>
        /// <param name="files">Dictionary of field name and file path reference.</param>
        /// <returns>The encoded multi-part data.</returns>
        private byte[] make_multipart_data(string boundary, IDictionary<string, string> fields, IDictionary<string, string> files = null)
        {
            // The whole body, headers and boundaries included, is encoded as Shift_JIS. AppendLine
            // emits Environment.NewLine, which is CRLF on Windows, matching the explicit "\r\n" in
            // the headers.
            var enc = System.Text.Encoding.GetEncoding("SHIFT_JIS");

            // Create message data
            MemoryStream data = new MemoryStream();

            if (fields != null)
            {
                StringBuilder body = new StringBuilder();
                foreach (string field in fields.Keys)
                {
                    // The boundary already carries the leading "--" added by MionCgi.
                    body.AppendLine(boundary);
                    body.AppendFormat("Content-Disposition: form-data; name=\"{0}\"\r\n", field);
                    // Must add two line feed to add content following field section.
                    body.AppendLine();
                    body.AppendLine(fields[field]);
                }

                byte[] message = enc.GetBytes(body.ToString());
                data.Write(message, 0, message.Length);
            }

            // Setup and add binary file datas.
            multipart_add_files(files, enc, data, boundary);

            // The closing delimiter is the boundary followed by "--". For example, the tick count
            // "12345" gives "--12345--".
            byte[] close = enc.GetBytes(boundary + "--\r\n");
            data.Write(close, 0, close.Length);

            byte[] postData = data.ToArray();
            data.Close();

            return postData;
        }

        private void multipart_add_files(IDictionary<string, string> files, Encoding enc, MemoryStream data, string boundary)
        {
            if (files != null)
            {
                // Each file becomes one part: headers, then the raw bytes copied in 100 KB chunks,
                // then a CRLF before the next boundary.
                foreach (string field in files.Keys)
                {
                    FileStream stream = new FileStream(Path.GetFullPath(files[field]), FileMode.Open, FileAccess.Read);
                    long total = stream.Length;
                    StringBuilder header = new StringBuilder();
                    header.AppendLine(boundary);
                    header.AppendFormat("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n", field, Path.GetFileName(files[field]));
                    header.AppendLine("Content-Type: application/octet-stream");
                    header.AppendLine("Content-Transfer-Encoding: binary");
                    // Content-Length is the length taken before copying. The copy loop below is
                    // checked against it.
                    header.AppendFormat("Content-Length: {0}\r\n", total);
                    header.AppendLine();

                    byte[] message = enc.GetBytes(header.ToString());
                    data.Write(message, 0, message.Length);

                    byte[] buffer = new byte[100 * 1024];
                    int size = 0;
                    int read = 0;
                    do
                    {
                        try
                        {
                            // A read failure is wrapped in HardwareException naming the file and
                            // the original message.
                            size = stream.Read(buffer, 0, buffer.Length);
                        }
                        catch (Exception ex)
                        {
                            throw new HardwareException(string.Format(Localization.WiiUPlugin_FileReadException, files[field], ex.Message), ex);
                        }
                        data.Write(buffer, 0, size);
                        read += size;
                    }
                    while (size > 0);

                    // If the bytes copied differ from the length taken up front, HardwareException
                    // is raised with both counts.
                    if (read != total)
                    {
                        throw new HardwareException(string.Format(Localization.WiiUPlugin_ErrorEndOfStream, files[field], read, total));
                    }
                    stream.Close();

                    byte[] postfixData = enc.GetBytes("\r\n");
                    data.Write(postfixData, 0, postfixData.Length);
                }
            }
        }

        private bool MionCgi(string IP, string cgi, string file = null, string expect = null, string parameter = null, string user = null, string password = null)
        {
            // With neither file nor parameter, an empty POST is sent, as for update.cgi and
            // sysrst.cgi.
            byte[] post = new byte[0];
            WebRequest req = NDIWebUtils.GetNDIWebRequest("http://" + IP + "/" + cgi);
            req.ContentType = "application/x-www-form-urlencoded";

            if (file != null)
            {
                // The tick count serves as the boundary string. make_multipart_data receives it
                // with "--" prepended, since every delimiter line starts that way.
                string boundary = Environment.TickCount.ToString();
                req.ContentType = "multipart/form-data; boundary=" + boundary;

                IDictionary<string, string> fields = new Dictionary<string, string>()
                {
                    { "comment", "Update Firmware" }
                };
                IDictionary<string, string> files = new Dictionary<string, string>()
                {
                    { "upfile", file }
                };

                post = make_multipart_data("--" + boundary, fields, files);
            }

            if (parameter != null)
            {
                // The form parameter text is sent as UTF-8 bytes.
                post = Encoding.UTF8.GetBytes(parameter);
            }

            req.Method = "POST";
            
            // Credentials are attached only when both user and password are non-blank.
            if (!string.IsNullOrWhiteSpace(user) && !string.IsNullOrWhiteSpace(password))
            {
                req.Credentials = new NetworkCredential(user, password);
            }

            // ContentLength is set before the request stream is opened, and it must equal the
            // bytes written.
            req.ContentLength = post.Length;
            // With no proxy, the request goes straight to the device address.
            req.Proxy = null;

            using (Stream stream = req.GetRequestStream())
            {
                stream.Write(post, 0, post.Length);
            }

            string result;
            using (WebResponse resp = req.GetResponse())
            {
                using (Stream response = resp.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(response))
                    {
                        result = reader.ReadToEnd();
                    }
                }
            }

            if (expect == null) { return true; }
            // The texts passed by UpdateMionBinary contain no regex metacharacters, so they act as
            // plain substring checks.
            return (new Regex(expect).Match(result).Success);
        }

        /// <summary>
        /// Runs one full update cycle for a single image against the device at IP. It returns true
        /// after every step succeeds. Any failure is reported at the current progress value and
        /// rethrown.
        /// </summary>
        private bool UpdateMionBinary(string name, string IP, MionBinaryType update_type)
        {
            string type = "Firmware";
            string CgiFile = "update_fw.cgi";
            string CgiExec = "do_fw_update.cgi";
            string CgiReboot = "request.cgi";
            string CgiAFTR = "signal_get.cgi";
            string CgiPowOff = "http_pow_off.cgi";
            int start = 0;

            // FPGA uses its own upload and apply CGIs but shares the preparation, reset and
            // polling steps.
            if (update_type == MionBinaryType.FPGA)
            {
                type = "FPGA";
                CgiFile = "update_fpga.cgi";
                CgiExec = "do_fpga_update.cgi";
                start = 50;
            }

            try
            {
                // set the MION for update
                try
                {
                    // Three preparation POSTs are sent in this order with credentials. Their
                    // replies are not checked.
                    MionCgi(IP, CgiReboot, null, null, "sdioif=0", MION_USER, MION_PASSWORD);
                    MionCgi(IP, CgiAFTR, null, null, "sig=VDD2_RSTOUT", MION_USER, MION_PASSWORD);
                    MionCgi(IP, CgiPowOff, null, null, null, MION_USER, MION_PASSWORD);
                }
                catch (Exception)
                {
                    // this happens if the device was already disconnected
                }
                utils.ReportUpdateProgress(start, String.Format(Localization.WiiUPlugin_SettingState, type, IP));
                // Empty POST whose reply is not checked. An HTTP error here still aborts through
                // the WebException handler below.
                MionCgi(IP, "update.cgi");

                // Upload the image file.
                start += 2;
                utils.ReportUpdateProgress(start, String.Format(Localization.WiiUPlugin_Uploading, type, IP));
                // The upload counts only if the reply contains "Confirmation". A miss becomes
                // HardwareException, which the handler below reports and rethrows.
                if (!MionCgi(IP, CgiFile, name, "Confirmation"))
                {
                    throw new HardwareException(String.Format(Localization.WiiUPlugin_UploadFailed, type, IP));
                }

                start += 8;
                utils.ReportUpdateProgress(start, String.Format(Localization.WiiUPlugin_Uploaded, type, IP));

                // Write the image in the uploaded file.
                start += 5;
                utils.ReportUpdateProgress(start, String.Format(Localization.WiiUPlugin_Updating, type, IP));
                // Applying the uploaded image succeeds only when the reply contains "Update
                // Complete".
                if (!MionCgi(IP, CgiExec, null, "Update Complete"))
                {
                    throw new HardwareException(String.Format(Localization.WiiUPlugin_UpdateFailed, type, IP));
                }

                start += 10;
                utils.ReportUpdateProgress(start, String.Format(Localization.WiiUPlugin_Updated, type, IP));

                // Restart the device.
                start += 15;
                utils.ReportUpdateProgress(start, String.Format(Localization.WiiUPlugin_Resetting, type, IP));
                // The reset request must be acknowledged with this exact text before polling
                // starts.
                if (!MionCgi(IP, "sysrst.cgi", null, "MION reset starts in about 3000 milli seconds"))
                {
                    throw new HardwareException(String.Format(Localization.WiiUPlugin_ResetFailed, type, IP));
                }

                int failed = 0;
                bool rebooted = false;
                // Polls every 3 seconds until the menu page answers, giving up after three failed
                // requests. A reply without the expected text is also counted as a failure.
                do
                {
                    start += 3;
                    utils.ReportUpdateProgress(start, String.Format(Localization.WiiUPlugin_Waiting, type, IP));
                    Thread.Sleep(3000);
                    try
                    {
                        rebooted = MionCgi(IP, "menu.cgi", null, "MION Board Configuration");
                        if (!rebooted) { failed++; }
                    }
                    catch (WebException wex)
                    {
                        failed++;
                        utils.ReportUpdateProgress(start, wex.Message);
                        utils.ReportUpdateProgress(start, String.Format(Localization.WiiUPlugin_ResetIncomplete, type, IP));
                    }
                } while (!rebooted && failed < 3);
                // failed can reach 3 only if no poll matched, because a match ends the loop first.
                // Two timeouts followed by the menu page leave failed at 2 and pass.
                if (failed == 3)
                {
                    throw new HardwareException(String.Format(Localization.WiiUPlugin_BridgeUnreachable, type, IP));
                }

                start += 5;
                utils.ReportUpdateProgress(start, String.Format(Localization.WiiUPlugin_Reset, type, IP));

                // device is all finished.
                start = 100;
                utils.ReportUpdateProgress(start, String.Format(Localization.WiiUPlugin_BinaryUpdated, type, IP));
            }
            catch (HardwareException hex)
            {
                // HardwareException messages are built from localized text, so they are reported
                // without the ERROR prefix the other handlers add.
                utils.ReportUpdateProgress(start, hex.Message);
                throw;
            }
            catch (WebException wex)
            {
                // display the authorization error rather than just "Unauthorized"
                if ((wex.Status == WebExceptionStatus.ProtocolError) && ((wex.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized))
                {
                    string message = "Device might be in use. Power-cycle it and try again.";
                    utils.ReportUpdateProgress(start, Localization.WiiUPlugin_ERROR + message);
                    throw new Exception(message, wex);
                }
                utils.ReportUpdateProgress(start, Localization.WiiUPlugin_ERROR + wex.Message);
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception, such as a failed file read, is reported with the ERROR
                // prefix at the current progress value and rethrown.
                utils.ReportUpdateProgress(start, Localization.WiiUPlugin_ERROR + ex.Message);
                throw;
            }

            return true;
        }
    }
}
