/*
 * Reinstalls an environment found by CommandUtils.FindEnvironment, using a newly created installer
 * engine that runs only after the EULA check passes.
 */
using Cyletec.Mugen;
using Cyletec.DevInterface.CommandlineParser;
using System;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class RebuildMissing
    {
        private readonly IApplication _app;

        public RebuildMissing(IApplication app)
        {
            _app = app;
        }

        public CommandOutput DoCommand(string envname = null)
        {
            CommandOutput rc = new CommandOutput("Install a missing environment from acrhive history");
            // envname defaults to null, is recorded in ParametersUsed even when null, and is
            // passed on to FindEnvironment.
            rc.ParametersUsed.Add("envname", envname);

            IEnvironmentInfo env = CommandUtils.FindEnvironment(_app, rc, envname, true);
            if (env != null)
            {
                try
                {
                    IInstallerEngine installerEngine = _app.CreateInstallerEngine();
                    // The EULA check runs before the environment is set, so a declined EULA leaves
                    // the new engine unused. RunAsync is then waited on synchronously, and any
                    // exception becomes a report.
                    if (_app.IsEulaAccepted(installerEngine, rc))
                    {
                        // Set the environment for the installer context
                        installerEngine.SetEnvironmentForReinstallation(env);
                        installerEngine.RunAsync(false).Wait();
                    }
                }
                catch (Exception e)
                {
                    rc.Reports.Add(new ErrorTextAndHelp(e));
                }
            }

            return rc;
        }
    }
}
