/*
 * Looks up a platform by name and reports the installation path of its default environment. When
 * the platform has no default, it reports the literal text "null" instead, both as a printed line
 * and as the object result.
 */
using System;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class GetDefault
    {
        readonly IRecorder _recorder;
        readonly IRecorderService _recorderService;

        public GetDefault(IRecorder recorder, IRecorderService recorderService)
        {
            this._recorder = recorder;
            this._recorderService = recorderService;

        }

        public CommandOutput DoCommand(string platformName)
        {
            CommandOutput rc = new CommandOutput("Get the default environment for a platform");
            rc.ParametersUsed.Add("platformName", platformName);

            var platform = _recorder.Platforms.GetByName(platformName);
            if (null == platform)
            {
                // An unknown platform name throws an exception instead of adding an error report
                // to rc.
                throw new Exception(string.Format(Localization.Errors_PlatformNotFound, platformName));
            }

            Execute(rc, platform);   
            return rc;
        }

        void Execute(CommandOutput rc, IPlatform platform)
        {
            if (_recorderService.HasDefaultEnvironment(platform))
            {
                var env = _recorderService.GetDefaultEnvironment(platform);
                rc.PrintedResults.Add(env.GetInstallationPath());
                rc.ObjectResult = env.GetInstallationPath();
            }
            else
            {
                // The string "null", not a null reference, is used so the printed and object
                // results stay the same.
                rc.PrintedResults.Add("null");
                rc.ObjectResult = "null";
            }
        }
    }
}
