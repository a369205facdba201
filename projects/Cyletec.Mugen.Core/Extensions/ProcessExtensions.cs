using System;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using Cyletec.Mugen;

namespace Cyletec.Mugen.Extensions
{
    /// <summary>
    /// Helpers for stopping child processes when work is cancelled.
    /// </summary>
    public static class ProcessExtensions
    {
        /// <summary>
        /// Kill the process, but swallows the exception if the process has already exited.
        /// </summary>
        /// <param name="process">The process being killed.</param>
        public static void SafeKill(this Process process)
        {
            try
            {
                // Any exception is swallowed here, not only the one raised when the process has
                // already exited, so callers never learn that a kill failed.
                process.Kill();
            }
            // Process has already exited.
            // This can happen in a race-condition if the killing thread checks
            // that the process is still running by calling HasExited just before the
            // process exits.
            catch (Exception)
            { 
                // Ignored if we could not kill the process, because it may be that he process has already died.
            }
        }

        /// <summary>
        /// Waits for the associated process to exit, with support for cancellation.
        /// If the cancellation token is triggered, cancellation to the output is also cancelled.
        /// The process will be killed at that point.
        /// Events will be synchronized with the thread belonging to the AsyncWaitHandle property of 
        /// the SynchronizingObject using the Invoke method.
        /// </summary>
        /// <param name="process">The process in which to wait for an exit on.</param>
        /// <param name="token">A <see cref="CancellationToken"/> allowing for users to triggger manual cancellation of 
        /// this process and any asynchronous event reading.</param>
        public static void WaitForExit(this Process process, CancellationToken token)
        {
            // Polls in bounded waits so the token is checked between them; once cancellation is
            // seen, the loop keeps going until the killed process actually exits.
            while (!process.WaitForExit(Utils.WaitProcExit))
            {
                // On each timeout after cancellation, this block runs again; the catches absorb
                // the errors from repeat cancel-read or kill calls.
                if (token.IsCancellationRequested)
                {
                    // Ensure that the process has not already exited
                    try
                    {
                        // Cancel any asynchronous output read operations that may occur.
                        if (process.StartInfo.RedirectStandardOutput)
                        {
                            // CancelOutputRead is called only when output was redirected, because
                            // the call is invalid when output is not redirected.
                            try { process.CancelOutputRead(); } catch (InvalidOperationException) { }
                        }
                        if (process.StartInfo.RedirectStandardError)
                        {
                            try { process.CancelErrorRead(); } catch (InvalidOperationException) { }
                        }

                        //Stop Out process if it's still running!
                        if (!process.HasExited)
                        {
                            // Between HasExited and Kill the process can still exit; the catch
                            // blocks below absorb that race.
                            process.Kill();
                        }
                    }
                    catch (Win32Exception)
                    {
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }

            //There is a known issue with the event code where a process completion event can 
            // happen before reading all the available text result for the process.
            // To work around this issue, after the event has been triggered, calling WaitForExit
            // will insure that the process has exited, and has completed reading console output
            // https://docs.microsoft.com/en-us/dotnet/api/system.diagnostics.process.beginoutputreadline?view=netframework-4.7.2#System_Diagnostics_Process_ErrorDataReceived
            process.WaitForExit();

            // Cancellation has been requested, and the process may be locked up so release any
            // locks by raising this exception.
            token.ThrowIfCancellationRequested();
        }

    }
}
