/*
 * Makes an environment the recorder service's default for a named platform and prints a
 * confirmation. One overload picks the environment whose installation path equals the current
 * directory; the other accepts either an installation path or an environment name. Both pass their
 * match, possibly null, to Execute, which resolves the platform by name and then sets the default.
 */
using System;
using System.IO;
using System.Linq;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class SetDefault
    {
        private readonly IRecorderService _recorderService;
        private readonly IRecorder _recorder;

        public SetDefault(IRecorderService recorderService, IRecorder recorder)
        {
            _recorderService = recorderService;
            _recorder = recorder;
        }

        /// <summary>
        /// Change the platform default environment to be the env pointed to by curdir
        /// </summary>
        public CommandOutput DoCommand(string platformName)
        {
            string envPath = Directory.GetCurrentDirectory();
            var rc = new CommandOutput("Set the default environment for a platform");
            rc.ParametersUsed.Add("platformName", platformName);
            // The comparison is current-culture and ignores case, against the exact
            // current-directory string, so running from a subfolder of the environment finds no
            // match.
            var env = _recorder.Environments.FirstOrDefault(e => e.GetInstallationPath().Equals(envPath, StringComparison.CurrentCultureIgnoreCase));
            Execute(rc, env, platformName);
            return rc;
        }

        /// <summary>
        /// Change the default environment for the associated platform
        /// </summary>
        public CommandOutput DoCommand(string environmentName, string platformName)
        {
            var rc = new CommandOutput("Set the default environment for a platform");
            rc.ParametersUsed.Add("environmentName", environmentName);
            rc.ParametersUsed.Add("platformName", platformName);
            // The first environment whose installation path or name equals the argument, ignoring
            // case, is used.
            var env = _recorder.Environments.FirstOrDefault(e => e.GetInstallationPath().Equals(environmentName, StringComparison.InvariantCultureIgnoreCase) || e.Name.Equals(environmentName, StringComparison.InvariantCultureIgnoreCase));
            Execute(rc, env, platformName);
            return rc;
        }

        /// <summary>
        /// Unlike the other commands, a missing environment or platform is thrown as an exception
        /// instead of being added to rc.Reports.
        /// </summary>
        private void Execute(CommandOutput rc, IEnvironmentInfo environment, string platformName)
        {
            if (environment is null)
            {
                throw new Exception(Localization.Cmd2_Simple_CantFindEnv);
            }

            // For a generic-platform environment, a platform name for which IsNX is true is
            // replaced by the literal "Platform" before the lookup.
            if (environment.IsGenericPlatform() && PlatformExtensions.IsNX(platformName))
            {
                platformName = "Platform";
            }

            var platform = _recorder.Platforms.GetByName(platformName);
            if (platform == null)
            {
                throw new Exception(string.Format(Localization.Errors_PlatformNotFound, platformName));
            }

            Execute(rc, environment, platform);
        }

        private void Execute(CommandOutput rc, IEnvironmentInfo environment, IPlatform platform)
        {
            _recorderService.SetDefaultEnvironment(platform, environment);
            rc.PrintedResults.Add(string.Format(Localization.Messages_EnvironmentSetAsDefault, environment.Name, platform.Name));
        }
    }
}
