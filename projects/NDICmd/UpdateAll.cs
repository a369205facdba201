/*
 * Updates every release in either the environment containing the current directory or one named
 * case-insensitively, delegating the work to the application's UpdateEnvironment. _core exposes
 * whether anything was updated in two ways: a printed message when nothing was, and the boolean
 * ObjectResult.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class UpdateAll
    {
        private readonly IRecorder _recorder;
        private readonly IApplication _app;

        public UpdateAll(IRecorder recorder, IApplication app)
        {
            _recorder = recorder;
            _app = app;
        }

        public CommandOutput DoCommand()
        {
            var rc = new CommandOutput("Update all Releases in the Environment at current directory location");
            var env = GSUtil.FindRecordedIEnvironmentInfoFromCurDir(_recorder);
            if (env is null)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_NoEnvInfo));
                return rc;
            }
            _core(rc, env);
            return rc;
        }

        public CommandOutput DoCommand(string envname)
        {
            var rc = new CommandOutput("Update all Releases in named Environment");
            rc.ParametersUsed.Add("envname", envname);
            // The first environment whose Name matches ignoring case is used; installation paths
            // are not accepted here.
            var env = _recorder.Environments.FirstOrDefault(e => string.Compare(e.Name, envname, ignoreCase: true) == 0);
            if (env is null)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_CantFindEnv));
                return rc;
            }
            _core(rc, env);
            return rc;
        }

        private void _core(CommandOutput rc, IEnvironmentInfo env)
        {
            // data_is_from_recorder: true is passed to UpdateEnvironment, and .Result blocks until it completes;
            // an exception from the task surfaces wrapped in an AggregateException.
            bool anyupdate = _app.UpdateEnvironment(rc, env, data_is_from_recorder: true).Result;

            if (!anyupdate)
            {
                // If no updates were available, we still want a message that says that
                string result = string.Format(Localization.Cmd2_Env_NoUpdatesAvailable, env.GetInstallationPath());
                // The message names the environment by its installation path, not by its Name.
                rc.PrintedResults.Add(result);
            }

            // ObjectResult carries the boolean for callers that read the result rather than the
            // printed text, and it is false when no update was found.
            rc.ObjectResult = anyupdate;
        }
    }
}
