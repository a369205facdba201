/*
 * Moves one family to a newer or explicitly requested release in either the environment containing
 * the current directory or one named case-insensitively. _core builds a fresh installer engine per
 * call, picks the family and an optional release from the argument, and sets the engine action. It
 * stops with an error if the engine's installation sequence is empty. Otherwise it prints each
 * planned family and version and runs the engine only after the EULA check passes.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class Update
    {
        private readonly IRecorder _recorder;
        private readonly IApplication _app;

        public Update(IRecorder recorder, IApplication app)
        {
            _recorder = recorder;
            _app = app;
        }

        public CommandOutput DoCommand(string family)
        {
            var rc = new CommandOutput("Update the named Family in the current Environment");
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
            var rc = new CommandOutput("Update the named Family in the named Environment");
            rc.ParametersUsed.Add("family", family);
            rc.ParametersUsed.Add("envname", envname);
            var env = (from e in _recorder.Environments where (string.Compare(e.Name, envname, ignoreCase: true) == 0) select e).FirstOrDefault();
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
            var engine = _app.CreateInstallerEngine();

            engine.SetEnvironment(engine.ActiveContext.Environments[env.Id]).ThrowIfFailure();

            // The argument is parsed by FamilyVersionParser, and FindBestMatch returns the family
            // in Item1 and, when one is picked, a specific release in Item2.
            var target = new FamilyVersionParser(family);
            var match = target.FindBestMatch(engine.ActiveContext.Families, _app.GS);
            var fam = match.Item1;
            if (fam is null)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_FamilyNotAvailable));
                return;
            }

            var old_release = fam.ReleaseInstalled;
            if (old_release is null)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_FamilyNotInstalled));
                return;
            }

            var new_release = match.Item2;
            // An explicit release becomes ReleaseSelected. Without one, the family is marked for
            // Update only when its installed release's Version equals VersionInstalled.
            if (new_release != null)
            {
                fam.ReleaseSelected = new_release;
            }
            else if (old_release.Version == fam.VersionInstalled)
            {
                fam.Action = InstallerAction.Update;
            }

            // If the selection ends up equal to the installed release, the action is cleared.
            // Asking for the version already present therefore leaves an empty sequence and
            // reports NoUpdateAvailable.
            if (fam.ReleaseSelected == old_release)
            {
                fam.Action = InstallerAction.NoAction;
            }

            if (!engine.InstallationSequenceByFamily.Any())
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_NoUpdateAvailable));
                return;
            }

            engine.InstallationSequenceByFamily.ForEach((f) => rc.PrintedResults.Add(string.Format(Localization.Cmd2_Simple_UpdatingTo, f.Name, f.ReleaseSelected.Version)));

            // When IsEulaAccepted returns false the command stops before running; rc is handed to
            // that method, so any report about it comes from there.
            if (!_app.IsEulaAccepted(engine, rc))
            {
                return;
            }

            engine.RunAsync().Wait();
        }
    }
}
