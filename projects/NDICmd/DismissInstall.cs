/*
 * Dismisses earlier installation errors for one environment by purging the installer engine's
 * recovery data. The engine is created once, in the constructor, and reused by each DoCommand.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.NDI.App.CommandLine;
using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class DismissInstall
    {
        private readonly IInstallerEngine _installerEngine;
        private readonly IApplication _appServices;

        public DismissInstall(IApplication appServices) : base()
        {
            _installerEngine = appServices.CreateInstallerEngine();
            _appServices = appServices;
        }

        public CommandOutput DoCommand(string envname = null)
        {
            CommandOutput rc = new CommandOutput("Dismiss previous installation errors (if any)");
            rc.ParametersUsed.Add("envname", envname);

            // When no environment is found, nothing is purged and rc is returned with whatever
            // FindEnvironment added to it.
            var env = CommandUtils.FindEnvironment(_appServices, rc, envname, true);
            if (env != null)
            {
                var installerEngine = _installerEngine;
                // A failed SetEnvironment throws here, so PurgeRecovery runs only after the
                // environment was set.
                installerEngine.SetEnvironment(env).ThrowIfFailure();
                installerEngine.PurgeRecovery();
            }


            return rc;
        }
    }
}
