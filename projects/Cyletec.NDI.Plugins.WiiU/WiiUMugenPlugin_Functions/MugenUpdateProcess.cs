/*
 * Wraps one child process for the update tools. The constructor builds its environment, wires
 * optional stdout and stderr line callbacks, and starts the process at once. WaitForExit blocks
 * until the process ends while watching the configuration's cancellation token. GetExitCode waits,
 * records the exit code and closes the process, so callers construct the object, optionally wait,
 * and then read the code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Cyletec.Mugen.WiiUMugenPlugin_Functions
{
    public class MugenUpdateProcess
    {
        public static int ERROR_CANCELLED = 1223;

        public Process process;
        public DataReceivedEventHandler stdout;
        public DataReceivedEventHandler stderr;
        /// <summary>
        /// Poll interval in milliseconds between cancellation checks while waiting.
        /// </summary>
        private readonly int THREADWAITTIME = 300;
        public CancellationToken token;
        public bool cancelled;


        /// <summary>
        /// Cached by the first GetExitCode call, because the process is closed then and its
        /// ExitCode can no longer be read.
        /// </summary>
        private int? exitcode;

        public MugenUpdateProcess(string filename, string arguments, DataReceivedEventHandler stdout, DataReceivedEventHandler stderr, UpdateConfiguration config,
                IDictionary<string, string> environmentVariables = null, bool skipSessionVariables = false)
        {
            this.stdout = stdout;
            this.stderr = stderr;
            this.token = config.CancellationToken;
            this.cancelled = false;
            this.process = new Process();

            ProcessStartInfo si = new ProcessStartInfo(filename);
            // Checked before anything starts, so a missing tool fails with FileNotFoundException
            // and no process is launched.
            if (!File.Exists(si.FileName))
                throw new FileNotFoundException(null, filename);
            
            si.UseShellExecute = false;
            si.CreateNoWindow = true;
            si.Arguments = arguments;

            // Later calls overwrite keys set by earlier ones, so the order below sets precedence:
            // CAFE variables first, then session variables, then the caller's own variables.
            Action<IDictionary<string, string>> SetEnvironmentVariables = (vars) =>
            {
                foreach (KeyValuePair<string, string> variable in vars)
                {
                    si.EnvironmentVariables[variable.Key] = variable.Value;
                }
            };

            IDictionary<string, string> cafeEnvironmentVariables = Update_Util.GetCafeEnvironmentVariables(config);
            SetEnvironmentVariables.Invoke(cafeEnvironmentVariables);

            // Session variables are skipped when the configuration targets a single dev kit or
            // when the caller asks to skip them.
            if (!config.SingleDevKit && !skipSessionVariables)
            {
                SetEnvironmentVariables.Invoke(Update_Util.GetSessionEnvironmentVariables(config));
            }

            if (environmentVariables != null)
            {
                SetEnvironmentVariables.Invoke(environmentVariables);
            }

            if (stdout != null)
            {
                si.RedirectStandardOutput = true;
                this.process.OutputDataReceived += stdout;
            }

            if (stderr != null)
            {
                si.RedirectStandardError = true;
                this.process.ErrorDataReceived += stderr;
            }

            this.process.StartInfo = si;
            this.process.Start();

            // Asynchronous reading can only begin after Start, and only for streams that were
            // redirected above.
            if (stdout != null)
                this.process.BeginOutputReadLine();

            if (stderr != null)
                this.process.BeginErrorReadLine();

        }

        public void WaitForExit()
        {
            while (!process.WaitForExit(this.THREADWAITTIME))
            {
                // On cancellation the loop does not exit. It kills the process and keeps polling
                // until the wait sees that the process has ended.
                if (this.token.IsCancellationRequested)
                {
                    this.cancelled = true;
                    try
                    {
                        if (this.stdout != null)
                            this.process.CancelOutputRead();

                        if (this.stderr != null)
                            this.process.CancelErrorRead();

                        if (!process.HasExited)
                            this.process.Kill();
                    }
                    catch (Win32Exception)
                    {
                        // PID terminated before we could kill it.
                    }
                    catch (System.InvalidOperationException)
                    {
                        // No process associated with this request
                    }
                }
            }
            process.WaitForExit(); // See MSDN for why this is called a second time
        }

        public int GetExitCode()
        {
            if (!this.exitcode.HasValue)
            {
                this.WaitForExit();
                this.exitcode = this.process.ExitCode;
                this.process.Close()    ;
            }

            // The cancel flag takes priority over the stored code, so a cancelled run returns
            // ERROR_CANCELLED even if the tool exited with 0.
            if (this.cancelled)
                return MugenUpdateProcess.ERROR_CANCELLED;
            else
                return this.exitcode.Value;
        }
    }
}
