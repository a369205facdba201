/*
 * Runs an external initialization executable to move a device to a target version, sending its
 * output to a progress callback and collecting it for error reports. Update sets CYLETEC_SDK_ROOT
 * to the given SDK root for the child process and restores the previous value in finally. For
 * NXSDEV devices it also starts a background task that hosts a named pipe, reads one XML
 * InitializeSDEV.Log per line and turns each into a progress event. For NXEDEV devices the command
 * line depends on the normalized target version. The pipe listener and a nonzero exit code both
 * set a shared errorFound flag, which makes Update throw a HardwareException with the command and
 * the collected log once the process has exited.
 */
namespace Cyletec.NDI.Plugins.NX
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Serialization;
    using Cyletec.Mugen;
    using Cyletec.Mugen.Extensions;

    /// <summary>
    /// Class that implements the target version get/set logic.
    /// </summary>
    public static class TargetFirmware
    {
        /// <summary>
        /// Blocks in WaitForExit(cancellationToken) until the child ends. Progress events come from
        /// three sources: the echoed command line, every stdout/stderr line at value 0, and, for
        /// SDEV only, pipe messages carrying real percentages.
        /// </summary>
        public static void Update(
            string sdkRoot,
            DeviceFound device,
            string version,
            CancellationToken cancellationToken,
            NDIHardwareUpdateProgressEventHandler progressCallback)
        {
            // Saved before any change so the finally block can put it back; if it was unset,
            // oldSdk is null and setting null removes the variable again.
            var oldSdk = Environment.GetEnvironmentVariable("CYLETEC_SDK_ROOT");
            try
            {
                string exeLocation = null;
                string namedPipe = null;
                // Written by both the pipe listener task and this thread, and read only after the
                // process has exited.
                bool errorFound = false;

                string deviceName = device?.Device?.Name;
                string args = null;
                var allLogMessages = new StringBuilder();
                // Handles both stdout and stderr lines: each is appended to allLogMessages for the
                // exception text and forwarded as a progress event at value 0. The end-of-stream
                // event carries null Data, which adds a blank line.
                var dataReceivedCallback = new DataReceivedEventHandler((s, e) =>
                {
                    allLogMessages.AppendLine(e.Data);
                    if (progressCallback != null)
                    {
                        progressCallback(device, new NDIHardwareUpdateProgressEventArgs(0, e.Data, device));
                    }
                });
                // Set on this process before the child starts; with UseShellExecute false the
                // child's environment is copied from the current one.
                Environment.SetEnvironmentVariable("CYLETEC_SDK_ROOT", sdkRoot);
                ProcessStartInfo startInfo;
                if (device.Device is NXSDEV)
                {
                    exeLocation = NXPlugin.GetInitializeSdevExePath(sdkRoot);
                    // A non-null pipe name is what later starts the pipe listener, so only the
                    // SDEV branch gets one.
                    namedPipe = $"NDI_{device.Device.Name}_{device.GetHashCode()}";
                    args = string.Join(
                        " ",
                        new List<string>()
                        {
                            "--target",
                            QuoteArgument(device.Device.Location),
                            "--verbose",
                            "--target-version",
                            QuoteArgument(version)
                        });
                }
                else if (device.Device is NXEDEV eDev)
                {
                    // Raised from inside the try, so the finally block still restores the
                    // environment variable when the serial is missing.
                    Action throwNoSerialException = () =>
                    {
                        var msg = "Unable to retrieve EDEV serial number.";
                        if (progressCallback != null)
                        {
                            progressCallback(device, new NDIHardwareUpdateProgressEventArgs(0, msg, device));
                        }

                        var e = new HardwareException(msg);
                        Logger.Instance.Log(e, true);
                        throw e;
                    };

                    var serial = eDev.Serial;
                    if (String.IsNullOrEmpty(serial))
                    {
                        throwNoSerialException();
                    }

                    exeLocation = NXPlugin.GetInitializePathForUSBDevice(sdkRoot, serial);
                    // NormalizeVersion keeps at most three components, so a fourth component never
                    // changes which branch below is taken.
                    var version_object = NormalizeVersion(version);

                    // Three command shapes. At 1.0.0 and above, the serial and the target version
                    // are passed. From 0.8.0 up to below 1.0.0, only the serial is passed, so
                    // "0.9.5" gives --target serial --verbose. Below 0.8.0 only
                    // --target-connected-usb is passed.
                    if (version_object >= new Version("0.8.0"))
                    {
                        if (version_object >= new Version("1.0.0"))
                        {
                            args = string.Join(
                            " ",
                            new List<string>
                            {
                                 "--target", QuoteArgument(serial), "--verbose", "--target-version", QuoteArgument(version)
                            });
                        }
                        else
                        {
                            args = string.Join(
                                " ",
                                new List<string>
                                {
                                     "--target", QuoteArgument(serial),
                                     "--verbose"
                                });
                        }
                    }
                    else
                    {
                        args = string.Join(
                            " ",
                            new List<string>
                            {
                                 "--target-connected-usb"
                            });
                    }
                }

                // Redirecting stdout and stderr needs UseShellExecute false, and
                // BeginOutputReadLine/BeginErrorReadLine below need the redirection.
                startInfo = new ProcessStartInfo()
                {
                    FileName = exeLocation,
                    Arguments = args,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                // The first progress message is the full command line.
                if (progressCallback != null)
                {
                    progressCallback(device, new NDIHardwareUpdateProgressEventArgs(0, exeLocation + " " + args + Environment.NewLine, device));
                }

                using (var process = new Process()
                {
                    StartInfo = startInfo
                })
                {
                    process.OutputDataReceived += dataReceivedCallback;
                    process.ErrorDataReceived += dataReceivedCallback;

                    if (!String.IsNullOrEmpty(namedPipe))
                    {
                        // The task is created with the same token, and it is started before
                        // process.Start so the listener runs alongside the child.
                        var updateLoggerListener = new System.Threading.Tasks.Task(() =>
                        {
                            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(InitializeSDEV.Log));

                            using (var pipe = new NamedPipeServerStream(namedPipe))
                            {
                                try
                                {
                                    // Blocks until a client connects. The token is checked only
                                    // between lines, not during this wait or during ReadLine.
                                    pipe.WaitForConnection();
                                    using (var sr = new StreamReader(pipe, Encoding.UTF8))
                                    {
                                        while (true)
                                        {
                                            if (cancellationToken.IsCancellationRequested)
                                            {
                                                break;
                                            }

                                            // Each line must be one complete XML Log document. A
                                            // null line (pipe closed) or an empty line counts as a
                                            // failure: it is reported, errorFound is set and the
                                            // process is killed.
                                            var receivedMessage = sr.ReadLine();
                                            if (String.IsNullOrEmpty(receivedMessage))
                                            {
                                                progressCallback?.Invoke(device, new NDIHardwareUpdateProgressEventArgs(0, "Unable to receive data from device.", device));
                                                errorFound = true;
                                                process.SafeKill();
                                                break;
                                            }

                                            InitializeSDEV.Log log;
                                            using (var strStream = new MemoryStream(Encoding.UTF8.GetBytes(receivedMessage)))
                                            using (var reader = XmlReader.Create(strStream))
                                            {
                                                // A malformed line throws here and goes to the catch
                                                // below, which closes the pipe and logs the error
                                                // but does not set errorFound.
                                                log = (InitializeSDEV.Log)serializer.Deserialize(reader);
                                            }

                                            // The value is clamped only for reporting, so 120 is
                                            // shown as 100. The exit check below uses the raw
                                            // value, so only exactly 100 ends the loop and 120
                                            // keeps reading.
                                            var progress = log.Progress.Value;
                                            if (progress > 100)
                                            {
                                                progress = 100;
                                            }

                                            progressCallback?.Invoke(device, new NDIHardwareUpdateProgressEventArgs(progress, log.Progress.Status, device));

                                            // Completion is checked before Error, so a message
                                            // with value 100 and an Error ends the loop without
                                            // reporting the error or killing the process.
                                            if (log.Progress.Value == 100)
                                            {
                                                break;
                                            }

                                            // An Error message is reported with its raw value and
                                            // the process is killed. errorFound is not set here,
                                            // so Update fails only if the exit code is nonzero.
                                            if (log.Error != null)
                                            {
                                                progressCallback?.Invoke(device, new NDIHardwareUpdateProgressEventArgs(log.Progress.Value, log.Error.Message, device));

                                                process.SafeKill();
                                                break;
                                            }
                                        }
                                    }
                                }
                                catch (Exception exception)
                                {
                                    // Any error while closing the pipe is ignored, so the logging
                                    // below still runs; the log text holds whatever output had
                                    // been collected up to this point.
                                    try
                                    {
                                        if (pipe != null && pipe.IsConnected)
                                        {
                                            pipe.Close();
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        /* Silently ignore any pipe force close error */
                                    }

                                    Logger.Instance.Log(
                                        new HardwareException(
                                            $"Listener error updating device '{deviceName}' to version '{version}' using command: exe:{exeLocation}, args:{args} {Environment.NewLine}" +
                                            $"Log:{Environment.NewLine}" +
                                            $"{allLogMessages.ToString()}{Environment.NewLine}" +
                                            $"------------- END OF HW LOG -------------{Environment.NewLine}",
                                            exception
                                        ),
                                        true);
                                }
                            }
                        }, cancellationToken);
                        // The listener task is not awaited, so it may still be running when Update
                        // returns.
                        updateLoggerListener.Start();
                    }

                    process.Start();
                    // Asynchronous reading may begin only after Start; the callbacks then run on
                    // other threads while this one waits.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    process.WaitForExit(cancellationToken);

                    // ExitCode is read only after the wait, so a nonzero code from a process
                    // killed by the listener is also counted as an error.
                    if (process.ExitCode != 0)
                    {
                        errorFound = true;
                    }

                    process.OutputDataReceived -= dataReceivedCallback;
                    process.ErrorDataReceived -= dataReceivedCallback;
                }

                // The outer exception carries the localized message for the user; the inner one
                // carries the command, the arguments and the full collected log.
                if (errorFound)
                {
                    throw new HardwareException(Localization.InstallerViewModel_HardwareUpdate_Failed,
                        new HardwareException(
                            $"Unable to update device '{deviceName}' to version '{version}' using command: exe:{exeLocation}, args:{args} {Environment.NewLine}" +
                            $"Log:{Environment.NewLine}" +
                            $"{allLogMessages.ToString()}{Environment.NewLine}" +
                            $"------------- END OF HW LOG -------------{Environment.NewLine}"
                        )
                    );
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("CYLETEC_SDK_ROOT", oldSdk);
            }
        }

        /// <summary>
        /// Quotes a value for a Windows command line. Null, empty, or values without a space, tab
        /// or quote are returned unchanged. Anything else is wrapped in quotes after escaping, so
        /// C:\My Dir\ becomes "C:\My Dir\\".
        /// </summary>
        internal static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            {
                return value;
            }

            // Each run of backslashes before a quote is doubled and the quote is escaped, so a\"b
            // becomes a\\\"b and still parses back to the same text.
            var escaped = Regex.Replace(value, @"(\\*)""", "$1$1\\\"");
            // Trailing backslashes are doubled so the last one does not escape the closing quote
            // added next.
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// strip anything after "+", replace "-" with a dot, keep only the first 3 components
        /// </summary>
        private static Version NormalizeVersion(string version)
        {
            // Everything from the first "+" on is dropped before dashes are replaced; a null
            // version throws here.
            int plus = version.IndexOf("+");
            string ver = string.Empty;

            if (plus > -1)
            {
                // remove everything after the plus sign
                ver = Utils.TokenReplacement(version.Substring(0, plus), "-", ".");
            } else
            {
                ver = Utils.TokenReplacement(version, "-", ".");
            }

            int dot = 0;
            int pos = 0;
            foreach (char c in ver)
            {
                if (c == '.')
                {
                    dot++;
                }
                if (dot == 3)
                {
                    break;
                }

                pos++;
            }

            ver = ver.Substring(0, pos);

            // Throws if the remaining text is not a valid Version, for example a single component
            // such as "1", an empty string or non-numeric parts.
            return new Version(ver);
        }


        private static int GetProgressFromString(int progress, string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return progress;
            } else if ((progress == 0) && message.Contains("targetManagerPath = "))
            {
                return 5;
            } else if ((progress == 5) && message.Contains("CyletecTargetManager Stopped."))
            {
                return 10;
            } else if ((progress == 10) && message.Contains("Unregister all targets in CyletecTargetManager."))
            {
                return 20;
            } else if ((progress == 20) && message.Contains("SDEV target key is"))
            {
                return 30;
            } else if ((progress == 30))
            {
                return 40;
            } else if ((progress == 40) && message.Contains("Wait 10 sec."))
            {
                var end = System.Threading.Tasks.Task.Delay(10000);
                end.Wait();
                return 60;
            } else if ((progress == 60) && message.Contains("Wait 10 sec."))
            {
                var end = System.Threading.Tasks.Task.Delay(10000);
                end.Wait();
                return 90;
            } else if ((progress == 90) && message.Contains("Sdev initialized SUCCEEDED."))
            {
                return 100;
            } else
            {
                return progress;
            }
        }
    }
}
