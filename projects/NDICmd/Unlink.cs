/*
 * Removes an archived environment through the environment service; the environment is chosen by
 * name or installation path, or is the recorded default when none is given. FindEnvironment
 * already reports lookup failures, so a null result simply returns. An exception from the deletion
 * becomes an error report instead of escaping.
 */
using System;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class Unlink
    {
        private readonly IApplication _appServices;
        private readonly IEnvironmentService _environmentService;

        public Unlink(IApplication appServices, IEnvironmentService environmentService)
        {
            _appServices = appServices;
            _environmentService = environmentService;
        }

        public CommandOutput DoCommand(string envname = null)
        {
            var rc = new CommandOutput("Unlink an environment from the archived list");
            rc.ParametersUsed.Add("envname", envname);

            var envInfo = _appServices.FindEnvironment(rc, envname);

            if (envInfo != null)
            {
                try
                {
                    _environmentService.DeleteOrphanedEnvironment(envInfo);
                }
                catch (Exception exception)
                {
                    rc.Reports.Add(new ErrorTextAndHelp(exception));
                }
            }

            return rc;
        }
    }
}
