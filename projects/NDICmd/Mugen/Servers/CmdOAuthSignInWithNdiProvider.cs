/*
 * Signs in by launching NDI.exe from the application's base directory with the user and server
 * names as arguments. It waits for the program to exit and treats exit code 0 as success. The
 * calling thread is blocked for the whole run, and the method then returns an already completed
 * task. A missing executable or a non-zero exit code throws ApplicationException.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Cyletec.Mugen.Servers
{
    [Obsolete]
    public class CmdOAuthSignInWithNdiProvider : IOAuthSignInProvider
    {
        /// <summary>
        /// Example: user dev and server Main give the arguments user dev server "Main"; only the
        /// server name is quoted.
        /// </summary>
        const string CommandLineParamsForGUI = "user {0} server \"{1}\"";

        public CmdOAuthSignInWithNdiProvider(OAuthServerInfo oAuthServer)
        {
            OAuthServer = oAuthServer;
        }

        public Task PromptForPasswordAsync()
        {
            System.Diagnostics.Process webAuthProcess = new System.Diagnostics.Process();

            string filepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NDI.exe");
            if (!File.Exists(filepath))
            {
                string.Format(Mugen.Localization.Cmdline_InvalidPathForClientGUI, filepath);
                throw new ApplicationException(Mugen.Localization.Cmdline_NoUIInNonInteractiveMode);
            }

            webAuthProcess.StartInfo = new System.Diagnostics.ProcessStartInfo(filepath);
            webAuthProcess.StartInfo.Arguments = string.Format(CommandLineParamsForGUI, OAuthServer.MugenCredentials.user, OAuthServer.Configuration.Name);
            // With UseShellExecute true, the program starts through the shell in its own visible
            // window.
            webAuthProcess.StartInfo.UseShellExecute = true;
            webAuthProcess.StartInfo.CreateNoWindow = false;

            Console.WriteLine(Mugen.Localization.Cmdline_StartingMugenClient);
            webAuthProcess.Start();
            webAuthProcess.WaitForExit();
            Console.WriteLine(Mugen.Localization.Cmdline_MugenClientWebAuthCompleted, webAuthProcess.ExitCode.ToString());

            // The exit code is printed first in every case; only 0 counts as success.
            if (webAuthProcess.ExitCode != 0)
            {
                throw new ApplicationException(Mugen.Localization.Cmdline_UnsuccessfulWebUIAuthentication);
            }

            return Task.FromResult(true);
        }

        public OAuthServerInfo OAuthServer { get; private set; }
    }
}
