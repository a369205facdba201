/*
 * Points a recorded environment at a new folder. Both DoCommand overloads find the environment
 * through CommandUtils.FindEnvironment, and the one-argument form passes null as the name. Only
 * when an environment is found do they hand it to Execute, which resolves the path and calls
 * AssociateEnvironment.
 */
using Cyletec.Mugen;
using Cyletec.DevInterface.CommandlineParser;
using System;
using System.IO;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class LocateMissing
    {
        private readonly IEnvironmentService _environmentService;
        private readonly IApplication _appServices;

        public LocateMissing(IApplication appServices, IEnvironmentService environmentService)
        {
            _appServices = appServices;
            _environmentService = environmentService;
        }

        public CommandOutput DoCommand(string envname, string path)
        {
            CommandOutput rc = new CommandOutput("Locate a missing environment that has been moved externally");
            rc.ParametersUsed.Add("envname", envname);
            rc.ParametersUsed.Add("path", path);

            IEnvironmentInfo env = CommandUtils.FindEnvironment(_appServices, rc, envname, true);
            if (env != null)
            {
                Execute(rc, env, path);
            }

            return rc;
        }

        public CommandOutput DoCommand(string path)
        {
            CommandOutput rc = new CommandOutput("Locate an environment that has been moved externally");
            rc.ParametersUsed.Add("path", path);

            // Passing null instead of a name leaves the lookup to FindEnvironment; on a miss, rc
            // is returned as FindEnvironment left it.
            IEnvironmentInfo env = CommandUtils.FindEnvironment(_appServices, rc, null, true);
            if (env != null)
            {
                Execute(rc, env, path);
            }

            return rc;
        }

        private void Execute(CommandOutput rc, IEnvironmentInfo env, string path)
        {
            string root = Path.GetPathRoot(path);
            string afn = Path.GetFileName(path);
            // Both checks use the path as passed in. For example, with env.Root D:\work and
            // env.Name Alpha, the relative path moved\ becomes D:\work\moved\. Because its
            // file-name part is empty, Alpha is appended, giving D:\work\moved\Alpha.
            path = root == string.Empty ? Path.Combine(env.Root, path) : path;
            path = afn == string.Empty ? Path.Combine(path, env.Name) : path;

            try
            {
                // A false result adds the localized environment-found message, and any exception
                // becomes a report.
                if (!_environmentService.AssociateEnvironment(env, path))
                {
                    rc.PrintedResults.Add(Cyletec.Mugen.Localization.Cmdline_EnvironmentFound);
                }
            }
            catch (Exception e)
            {
                rc.Reports.Add(new ErrorTextAndHelp(e));
            }
        }
    }
}
