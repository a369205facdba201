/*
 * Moves or renames a recorded environment. Both DoCommand overloads resolve the environment with
 * CommandUtils.FindEnvironment, and the single-argument form passes null for the name. Only when
 * an environment is found does Execute build the destination and run the move.
 */
using Cyletec.Mugen;
using Cyletec.DevInterface.CommandlineParser;
using System;
using System.IO;
using System.Threading;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class Move
    {
        private readonly IApplication _appServices;
        private readonly IEnvironmentService _environmentService;

        public Move(IApplication appServices, IEnvironmentService environmentService)
        {
            _appServices = appServices;
            _environmentService = environmentService;
        }

        public CommandOutput DoCommand(string envname, string destination)
        {
            CommandOutput rc = new CommandOutput("Move / rename an existing environment");
            rc.ParametersUsed.Add("envname", envname);
            rc.ParametersUsed.Add("destination", destination);

            IEnvironmentInfo env = CommandUtils.FindEnvironment(_appServices, rc, envname, true);
            if (env != null)
            {
                Execute(rc, env, destination);
            }

            return rc;
        }

        public CommandOutput DoCommand(string destination)
        {
            CommandOutput rc = new CommandOutput("Move / rename an existing environment");
            rc.ParametersUsed.Add("destination", destination);

            IEnvironmentInfo env = CommandUtils.FindEnvironment(_appServices, rc, null, true);
            if (env != null)
            {
                Execute(rc, env, destination);
            }

            return rc;
        }

        private void Execute(CommandOutput rc, IEnvironmentInfo env, string destination)
        {
            string root = Path.GetPathRoot(destination);
            string afn = Path.GetFileName(destination);
            // A relative destination is anchored at env.Root, and one ending in a separator gets
            // env.Name appended. For example, D:\envs\ becomes D:\envs\Alpha for an environment
            // named Alpha, while D:\envs\Beta is used as given.
            destination = root == string.Empty ? Path.Combine(env.Root, destination) : destination;
            destination = afn == string.Empty ? Path.Combine(destination, env.Name) : destination;

            try
            {
                // The move is waited on synchronously with no cancellation. A failure surfaces
                // from Wait as an AggregateException and is recorded as a report in rc.
                _environmentService.MoveEnvironmentAsync(env, destination, CancellationToken.None, null).Wait();
            }
            catch (Exception e)
            {
                rc.Reports.Add(new ErrorTextAndHelp(e));
            }
        }
    }
}
