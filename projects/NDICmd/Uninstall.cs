/*
 * Uninstalls one family from either the environment containing the current directory or one named
 * case-insensitively. Each DoCommand records its parameters, resolves the environment and calls
 * _core. _core selects the installed family and refuses releases it won't remove. It then prints
 * the engine's planned families and runs the engine synchronously.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class Uninstall
    {
        /// <summary>
        /// Created in the constructor and reused across calls; _core sets its environment each time
        /// before querying families.
        /// </summary>
        private readonly IInstallerEngine _installerEngine;
        private readonly IRecorder _recorder;

        public Uninstall(IApplication app, IRecorder recorder)
        {
            _installerEngine = app.CreateInstallerEngine();
            _recorder = recorder;
        }

        public CommandOutput DoCommand(string family)
        {
            var rc = new CommandOutput("Uninstall the named Family from the current Environment");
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
            var rc = new CommandOutput("Uninstall the named Family from the named Environment");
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
            var engine = _installerEngine;
            engine.SetEnvironment(engine.ActiveContext.Environments[env.Id]).ThrowIfFailure();

            // Families with an empty VersionInstalled are skipped, so naming a known but
            // uninstalled family yields FamilyNotAvailable rather than FamilyNotInstalled.
            var matchingFamilies = from f in engine.ActiveContext.Families where (f.VersionInstalled != string.Empty) && string.Compare(f.Name, family, ignoreCase: true) == 0 select f;
            var fam = matchingFamilies.FirstOrDefault();
            if (fam == null)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_FamilyNotAvailable));
                return;
            }

            var target = fam.ReleaseInstalled;
            if (target == null)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_FamilyNotInstalled));
                return;
            }

            // Removal goes ahead only for Zarf-packaged or global releases. For example, a
            // non-Zarf, non-global release reports the CantUninstall error with its help text, and
            // nothing runs.
            bool applies = (target.PackagingFormat != Cyletec.NDI.Common.Models.PackagingFormat.Zarf) && !target.IsGlobal;

            if (applies)
            {
                string error = Localization.Cmd2_Env_CantUninstall_Error;
                string help = Localization.Cmd2_Env_CantUninstall_Help;
                var errorAndHelp = new ErrorTextAndHelp(ProblemSeverity.Error, error, help);
                rc.Reports.Add(errorAndHelp);
                return;
            }

            fam.Action = InstallerAction.Uninstall;
            // The sequence is read after Action is set, so the printout lists each family in the
            // engine's installation sequence as it stands after that change.
            engine.InstallationSequenceByFamily.ForEach((f) => rc.PrintedResults.Add(string.Format(Localization.Cmd2_Simple_Uninstalling, f.Name)));
            // Wait blocks until the run finishes, and a failure in the run surfaces as an
            // AggregateException rather than as an error report.
            _installerEngine.RunAsync().Wait();
        }
    }
}
