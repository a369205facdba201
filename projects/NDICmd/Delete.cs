/*
 * Deletes a recorded environment chosen by case-insensitive name. It points the global default
 * environment at the target for the duration of the call and refuses when the current directory
 * lies inside the environment's installation path. Otherwise it hands the deletion to the
 * environment commands. On both the refusal and the normal return it puts the previous default
 * name and root back.
 */
using System;
using System.Linq;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using Cyletec.NDI.App.CommandLine;
using Cyletec.NDI.Utilities.Extensions;
using Unity;
using static Cyletec.Mugen.EnvironmentInfoExtensions;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class Delete
    {
        private readonly IRecorder _recorder;
        private readonly IGlobalAppState _gs;
        private readonly IUnityContainer _services;

        public Delete(IRecorder recorder, IGlobalAppState gs, IUnityContainer services) : base()
        {
            _recorder = recorder;
            _gs = gs;
            _services = services;
        }

        public CommandOutput DoCommand(string envname)
        {
            CommandOutput rc = new CommandOutput("Delete Environment by name");
            rc.ParametersUsed.Add("envname", envname);

            IEnvironmentInfo env = _recorder.Environments
                .FirstOrDefault(e => string.Compare(e.Name, envname, true) == 0);
            if (null == env)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error,
                    Localization.Cmd2_Simple_CantFindEnv));
                return rc;
            }

            var defaultEnv = _gs.DefaultEnvironment;
            // Backup of the default environment's name and root; both return paths below restore
            // from it.
            gsEnvironmentSelector bupIENV = new gsEnvironmentSelector() { Name = defaultEnv.Name, RootDir = defaultEnv.RootDir };
            defaultEnv.Name = env.Name;
            defaultEnv.RootDir = env.Root;

            string askPath = env.GetInstallationPath();

            // Deleting the environment the process is currently inside is refused, and the default
            // is restored before this early return.
            if (System.Environment.CurrentDirectory.IsSubPathOf(askPath))
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error,
                    Localization.Cmd2_Simple_CantDeleteEnvFromInside));
                defaultEnv.Name = bupIENV.Name;
                defaultEnv.RootDir = bupIENV.RootDir;
                return rc;
            }

            _services.Resolve<EnvironmentCommands>().DeleteEnvironment(rc, env, true);

            defaultEnv.Name = bupIENV.Name;
            defaultEnv.RootDir = bupIENV.RootDir;

            return rc;
        }
    }
}
