/*
 * Rolls one installed family back to its earlier release, in either the environment containing the
 * current directory or one named case-insensitively. Both DoCommand overloads record their
 * parameters, resolve the environment and hand off to _core. _core adds an error report for the
 * first unmet precondition and stops there; otherwise it marks the family for rollback and runs
 * the installer engine to completion.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class Rollback
    {
        /// <summary>
        /// Created once in the constructor and shared by every call; _core points it at the
        /// requested environment each time before reading its families.
        /// </summary>
        private readonly IInstallerEngine _installerEngine;
        private readonly IRecorder _recorder;

        public Rollback(IRecorder recorder, IApplication app)
        {
            _installerEngine = app.CreateInstallerEngine();
            _recorder = recorder;
        }

        public CommandOutput DoCommand(string family)
        {
            var rc = new CommandOutput("Rollback the named Family in the current Environment");
            rc.ParametersUsed.Add("family", family);
            var env = GSUtil.FindRecordedIEnvironmentInfoFromCurDir(_recorder);
            if (env is null)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_NoEnvInfo));
                return rc;
            }
            _core(rc, env, family);
            return rc;
        }

        public CommandOutput DoCommand(string family, string envname)
        {
            var rc = new CommandOutput("Rollback the named Family in the named Environment");
            rc.ParametersUsed.Add("family", family);
            rc.ParametersUsed.Add("envname", envname);
            var env = _recorder.Environments.FirstOrDefault(e => string.Compare(e.Name, envname, ignoreCase: true) == 0);
            if (env is null)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_CantFindEnv));
                return rc;
            }
            _core(rc, env, family);
            return rc;
        }

        private void _core(CommandOutput rc, IEnvironmentInfo env, string family)
        {
            var engine = _installerEngine;

            // The engine's own environment entry is looked up by the recorder's Id, and the result
            // goes to ThrowIfFailure instead of being added to rc.Reports.
            engine.SetEnvironment(engine.ActiveContext.Environments[env.Id]).ThrowIfFailure();

            // Only families with a non-empty installed version count, so a name that exists but
            // isn't installed reports FamilyNotAvailable; the first case-insensitive match wins.
            var matchingFamilies = from f in engine.ActiveContext.Families where (f.VersionInstalled != string.Empty) && string.Compare(f.Name, family, ignoreCase: true) == 0 select f;
            var fam = matchingFamilies.FirstOrDefault();
            if (fam == null)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_FamilyNotAvailable));
                return;
            }

            var old_release = fam.ReleaseInstalled;
            if (old_release == null)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_FamilyNotInstalled));
                return;
            }

            // Rollback is offered only for Zarf-packaged releases, and then only when the family
            // also has a RollbackRelease to return to.
            if (old_release.PackagingFormat != Cyletec.NDI.Common.Models.PackagingFormat.Zarf)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_RollbackNeedsZarf));
                return;
            }

            if (fam.RollbackRelease is null)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_NothingToRollBackTo));
                return;
            }

            fam.Action = InstallerAction.Rollback;
            // Wait blocks the command until the engine run ends, and an exception from the run
            // arrives wrapped in an AggregateException.
            _installerEngine.RunAsync().Wait();
        }
    }
}
