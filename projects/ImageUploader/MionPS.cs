/*
 * Launches the mionps.exe tool under the CAFE_ROOT directory with the arguments passed in, and
 * returns its exit code, or -1 if launching or reading the result throws. Before launching,
 * Windowsify turns the composed path into Windows form: a leading /cygdrive/X/ prefix becomes a
 * drive letter such as X:, and forward slashes become backslashes.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace ImageUploader
{
    class MionPS
    {
        internal static int Run(String args)
        {
            Int32 exitCode = -1;
            ProcessStartInfo startInfo = new ProcessStartInfo();
            Process mionProc = new Process();

            // If CAFE_ROOT is unset, GetEnvironmentVariable returns null, and concatenating it
            // leaves only the relative tool path.
            String filename = System.Environment.GetEnvironmentVariable("CAFE_ROOT") + "/system/bin/tool/mionps.exe";
            filename = Windowsify(filename);

            try
            {

                startInfo.Arguments = args;
                startInfo.FileName = filename;
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                mionProc.StartInfo = startInfo;

                mionProc.Start();

                // Waits at most 15000 ms. If the process has not exited by then, reading ExitCode
                // throws InvalidOperationException, which the catch below reports before returning
                // -1.
                mionProc.WaitForExit(15000);

                exitCode = mionProc.ExitCode;
                mionProc.Close();
                mionProc.Dispose();
                mionProc = null;

                return exitCode;
            }
            catch (Exception ex)
            {
                // A missing executable, a start failure or an unfinished process all end here,
                // returning the initial -1.
                System.Console.WriteLine("Exception occured when launching mionps!");
                System.Console.WriteLine("Will not write OS flag data to MION!");
                System.Console.WriteLine("Arguments: " + startInfo.Arguments);
                System.Console.WriteLine("Exception message: " + ex.Message);
                return exitCode;
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged before any prefix checks.
        /// </summary>
        internal static String Windowsify(String input)
        {
            String cygPath = System.Environment.GetEnvironmentVariable("CYGWIN_PATH");
            if (String.IsNullOrEmpty(input)) { return input; }

            Int32 idx = -1;
            idx = input.IndexOf("/cygdrive///");
            // The prefix is accepted only at index 0 or 1, so a single leading character before it
            // still matches.
            if (idx == 0 || idx == 1)
            {
                if (!String.IsNullOrEmpty(cygPath))
                {
                    // Rewrites the triple-slash form into CYGWIN_PATH plus cygdrive/. Without
                    // CYGWIN_PATH the input comes back untouched, with its slashes not converted.
                    input = input.Replace("/cygdrive///", Path.Combine(cygPath, "cygdrive/"));
                }
                else
                {
                    return input;
                }
            }

            idx = input.IndexOf("/cygdrive/");
            if (idx == 0 || idx == 1)
            {
                // Example: for "/cygdrive/c/work/img", idx is 0, so the drive is the character at
                // index 10 ('c'). Removing 11 characters leaves "/work/img", which becomes
                // "c:\work\img".
                Char drive = input.ToCharArray()[10 + idx];
                input = input.Remove(0, 11 + idx);
                input = input.Replace('/', '\\');
                input = drive + ":" + input;
            }
            else
            {
                input = input.Replace('/', '\\');
            }
            return input;
        }

    }
}
