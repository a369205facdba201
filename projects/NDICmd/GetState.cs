/*
 * Reports one status string for a named environment, taken from the first check that fails in a
 * fixed order.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using Cyletec.NDI.App.CommandLine;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class GetState
    {
        private readonly IApplication _appServices;

        public GetState(IApplication appServices) : base()
        {
            _appServices = appServices;
        }

        public CommandOutput DoCommand(string envname)
        {
            CommandOutput rc = new CommandOutput("Get status of an environment");
            rc.ParametersUsed.Add("envname", envname);

            var env = CommandUtils.FindEnvironment(_appServices, rc, envname, true);
            if (env != null)
            {
                string sResult;

                // Order decides the result: Missing outranks a failed install, a failed install
                // outranks a bad SDK, and only an environment passing all three checks is Valid.
                // Example: IsMissing false, IsInstallValid false, IsSDKValid false gives the
                // failed-install message.
                if (env.IsMissing)
                {
                    sResult = Localization.Cmd2_EnvState_Missing;
                }
                else if (!env.IsInstallValid)
                {
                    sResult = Localization.Cmd2_EnvState_FailedInstall;
                }
                else if (!env.IsSDKValid)
                {
                    sResult = Localization.Cmd2_EnvState_BadSDK;
                }
                else
                {
                    sResult = Localization.Cmd2_EnvState_Valid;
                }

                rc.PrintedResults.Add(sResult);
                rc.ObjectResult = sResult;

            }

            return rc;
        }
    }
}
