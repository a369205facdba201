/*
 * Imports an environment from a filesystem path into the recorded list. A lookup first rejects a
 * path that already resolves to a known environment. A relative path is then anchored to the
 * process's current directory, and the import's outcome or exception is written into the returned
 * CommandOutput.
 */
using Cyletec.Mugen;
using Cyletec.DevInterface.CommandlineParser;
using System;
using System.IO;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class Link
    {
        private readonly IEnvironmentService _environmentService;
        private readonly IApplication _appServices;

        public Link(IEnvironmentService environmentService, IApplication appServices)
        {
            _environmentService = environmentService;
            _appServices = appServices;
        }

        /// <summary>
        /// Link an externally defined environment to the archived list
        /// </summary>
        /// <param name="path">Path of the environment to import</param>
        /// <returns></returns>
        public CommandOutput DoCommand(string path)
        {
            CommandOutput rc = new CommandOutput("Link an externally defined environment to the archived list");
            rc.ParametersUsed.Add("path", path);

            // A non-null result means the path already names a recorded environment, so nothing is
            // imported.
            IEnvironmentInfo environmentInfo = CommandUtils.FindEnvironment(_appServices, rc, path, false);
            if (environmentInfo != null)
            {
                // Environment already imported
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.CommandLineUserError, 
                    string.Format(Localization.Cmd2_SimpleEnvironment_Already_Archived, path)));
                return rc;
            }

            string root = Path.GetPathRoot(path);
            // GetPathRoot returns an empty root for a relative path such as envs\a, which then
            // becomes <current directory>\envs\a; rooted paths are used unchanged.
            path = root == string.Empty ? Path.Combine(Directory.GetCurrentDirectory(), path) : path;

            try
            {
                if (_environmentService.ImportEnvironment(path) == null)
                {
                    rc.PrintedResults.Add(Cyletec.Mugen.Localization.Cmdline_EnvironmentFound);
                }
            }
            catch (Exception e)
            {
                // Import failures are turned into a report rather than thrown, so the caller still
                // receives rc.
                rc.Reports.Add(new ErrorTextAndHelp(e));
            }

            return rc;
        }
    }
}
