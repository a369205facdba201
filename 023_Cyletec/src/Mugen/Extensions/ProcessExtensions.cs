using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;


namespace Cyletec.Mugen.Extensions
{
	/// <summary>
	/// Process Extensions Helper Methods
	/// </summary>
	public static class ProcessExtensions
	{
		/// <summary>
		/// Attempts to kill process and supresses any thrown exceptions.
		/// </summary>
		/// <param name="process"></param>
		public static void SafeKill(this Process process)
		{
			try
			{
				process.Kill();
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// Waits infinitely for Process.Exit, then will close IO Redirects and kill if token is cancelled.
		/// </summary>
		/// <param name="process"></param>
		/// <param name="token"></param>
		public static void WaitForExit(this Process process, CancellationToken token)
		{
			// Polls in slices of Utils.WaitProcExit so the token is checked between waits.
			// Cancellation keeps looping until the process really exits.
			while (!process.WaitForExit(Utils.WaitProcExit))
			{
				if (token.IsCancellationRequested)
				{
					try
					{
						// Async reads are cancelled before the kill so the output handlers stop
						// receiving data. Errors from a process that has already exited are
						// ignored.
						if (process.StartInfo.RedirectStandardOutput) try { process.CancelOutputRead(); } catch (InvalidOperationException) { }
						if (process.StartInfo.RedirectStandardError) try { process.CancelErrorRead(); } catch (InvalidOperationException) { }
						if (!process.HasExited) process.Kill();
					}
					catch (Win32Exception) { }
					catch (InvalidOperationException) { }
				}
			}

			// Call once more to ensure all async handlers have completed.
			process.WaitForExit();

			// Throws only after the process has exited and been waited on, so the caller never
			// sees cancellation while the process is still running.
			token.ThrowIfCancellationRequested();
		}
	}
}
