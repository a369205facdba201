/*
 * Installs a family, with an optional version, into either the environment recorded for the
 * current directory or one found by case-insensitive name. Both DoCommand overloads only resolve
 * the environment, reporting an error when none is found, and then share _core. _core creates a
 * fresh installer engine, picks the best matching family and release, and lists the installation
 * sequence. It then checks EULA acceptance, runs the install and prints each release's final
 * status. Refusals become Error reports in the returned output, while a failed SetEnvironment
 * throws.
 */
using System.Linq;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using Cyletec.NDI.App.CommandLine;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class Install
    {
        private readonly IRecorder _recorder;
        private readonly IApplication _app;

        
        public Install(IApplication app, IRecorder recorder) : base()
        {
            this._recorder = recorder;
            _app = app;

        }

        public async System.Threading.Tasks.Task<CommandOutput> DoCommand(string family)
        {
            CommandOutput rc = new CommandOutput("Install the named Family to the current Environment");
            rc.ParametersUsed.Add("family", family);

            IEnvironmentInfo env = _recorder.FindRecordedIEnvironmentInfoFromCurDir();
            if (null == env)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_NoEnvInfo));
                return rc;
            }
            
            await _core(rc, env, family);
            return rc;   
        }

        public async System.Threading.Tasks.Task<CommandOutput> DoCommand(string family, string envname)
        {
            CommandOutput rc = new CommandOutput("Install the named Family into the named Environment");
            rc.ParametersUsed.Add("family", family);
            rc.ParametersUsed.Add("envname", envname);

            IEnvironmentInfo env = _recorder.Environments
                    .Where(e => string.Compare(e.Name, envname, true) == 0)
                    .FirstOrDefault();
            if (null == env)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_CantFindEnv));
                return rc;
            }
            
            await _core(rc, env, family);
            return rc;
        }



        async System.Threading.Tasks.Task _core(CommandOutput rc, IEnvironmentInfo env, string family)
        {
            var ie = _app.CreateInstallerEngine();
            var aId = env.Id;
            // The engine is bound to its own environment object, looked up by Id in its active
            // context, not to the recorder's object.
            var aEnv = ie.ActiveContext.Environments[aId];
            ie.SetEnvironment(aEnv).ThrowIfFailure();

            FamilyVersionParser parser = new FamilyVersionParser(family);
            // Item1 is the matched family and Item2 the release to install; either may be null,
            // and each is checked separately below.
            var matches = parser.FindBestMatch(ie.ActiveContext.Families, _app.GS);
            var famToInstall = matches.Item1;

            if (null == famToInstall)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_FamilyNotAvailable));
                return;
            }

            // A family with any non-empty installed version is refused; this command does not
            // replace an existing install.
            if (famToInstall.VersionInstalled != string.Empty)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_FamilyAlreadyInstalled));
                return;
            }

            var releaseToInstall = matches.Item2;
            if (null == releaseToInstall)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_CantFindRelease));
                return;
            }

            // The release is selected on the family before InstallationSequenceByFamily is read
            // below.
            famToInstall.ReleaseSelected = releaseToInstall;

            if (!ie.InstallationSequenceByFamily.Any())
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.Error, Localization.Cmd2_Simple_NoReleasesAvailable));
                return;
            }

            // Every family in the sequence is printed with its selected version before the EULA
            // check, so the list appears even when installation stops there.
            ie.InstallationSequenceByFamily.ForEach(f =>
            {
                rc.PrintedResults.Add(string.Format(Localization.Cmd2_Simple_Installing, f.Name, f.ReleaseSelected.Version));
            });

            // When IsEulaAccepted returns false, nothing is installed and no report is added here.
            if (!_app.IsEulaAccepted(ie, rc))
            {
                return;
            }

            await ie.RunAsync(false);
            rc.PrintedResults.Add(Localization.Cmdline_Install_InstallFinish);
            // After the run, each release in the full installation sequence is printed as its
            // display name followed by its status.
            foreach (var rel in ie.InstallationSequence
                )
            {
                rc.PrintedResults.Add($"{rel.DisplayName}...{rel.Status}");
            }
        }

    }
}
