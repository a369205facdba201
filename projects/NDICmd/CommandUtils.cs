/*
 * Resolves an environment for commands that take an optional environment argument, adding an error
 * to the supplied CommandOutput when it can't. With no name it starts from the recorded default
 * and fails at once if there is none; a found default's name is then looked up again among the
 * recorder's environments like any given name, so the default must also be in that list.
 */
using System.IO;
using System.Linq;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal static class CommandUtils
    {
        /// <summary>
        /// Locate a named or archived environment
        /// If envname==null, the default environment for this platform (GSUtil platform)
        /// </summary>
        public static IEnvironmentInfo FindEnvironment(this IApplication services, CommandOutput rc, string envname = null, bool logError = true)
        {
            IEnvironmentInfo envInfo = null;
            if (envname is null)
            {
                envInfo = GSUtil.GetRecordedIEnvironmentInfoFromGS(services.GS, rc, services.Recorder, false);
                if (envInfo is null)
                {
                    rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_Environment_Default_Not_Found));
                    return null;
                }
                envname = envInfo.Name; // So we can handle error cases below.
            }

            // A value with no path root, such as "dev", is matched against environment names
            // ignoring case, while a rooted one, such as "C:\envs\dev", is matched against
            // installation paths.
            if (Path.GetPathRoot(envname) == string.Empty)
            {
                envInfo = services.Recorder.Environments.FirstOrDefault(e => string.Compare(e.Name, envname, ignoreCase: true) == 0);
            }
            else
            {
                envInfo = services.Recorder.Environments.FirstOrDefault(e => string.Compare(e.GetInstallationPath(), envname, ignoreCase: true) == 0);
            }

            if (envInfo is null && logError)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, string.Format(Localization.Cmd2_Simple_Environment_Not_Archived, envname)));
            }

            return envInfo;
        }
    }
}
