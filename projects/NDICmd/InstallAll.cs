using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Install all families available to install from the base of the current environment path.
    /// </summary>
    [FullParticipationWith("CommandLineParser")]
    public sealed class InstallAll
    {
        private readonly IInstallerEngine _installerEngine;
        private readonly IRecorder _recorder;
        private readonly IApplication _app;
        private bool _settingVersion;

        /// <summary>
        /// Construct our object, creating an installer engine from the application.
        /// </summary>
        /// <param name="recorder">Recorder.</param>
        /// <param name="app">App.</param>
        public InstallAll(IRecorder recorder, IApplication app)
        {
            _installerEngine = app.CreateInstallerEngine();
            _recorder = recorder;
            _app = app;
        }

        /// <summary>
        /// Install all compatible Families to the "current environment" container.
        /// </summary>
        /// <returns></returns>
        public CommandOutput DoCommand()
        {
            CommandOutput rc = new CommandOutput("Install all compatible Families to the current Environment");
            rc.ParametersUsed.Add("family", "all");

            IEnvironmentInfo env = GSUtil.FindRecordedIEnvironmentInfoFromCurDir(_recorder);
            if (env == null)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.CommandLineUserError,
                    Cyletec.Mugen.Localization.Cmd2_Simple_NoEnvInfo));
                return rc;
            }

            // Do the install operation
            _core(rc, env);
            return rc;
        }

        /// <summary>
        /// Install all compatible Families to the specified environment.
        /// </summary>
        /// <param name="envname"> Name of an existing environment. </param>
        /// <returns></returns>
        public CommandOutput DoCommand(string envname)
        {
            CommandOutput rc = new CommandOutput("Install all compatible Families to the specified Environment");
            rc.ParametersUsed.Add("family", "all");
            rc.ParametersUsed.Add("envname", envname);

            // Environment names match case-insensitively and the first match wins, so two names
            // differing only in case resolve to whichever the recorder lists first.
            IEnvironmentInfo env = _recorder.Environments.Where(e => string.Compare(e.Name, envname, ignoreCase: true) == 0).FirstOrDefault();
            if (env == null)
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.CommandLineUserError,
                Cyletec.Mugen.Localization.Cmd2_Simple_CantFindEnv));
                return rc;
            }

            // Do the install operation
            _core(rc, env);
            return rc;
        }

        /// <summary>
        /// Helper to encapsolate some behavior that is somewhat not thread safe, as this CLI is multi-threaded.
        /// </summary>
        /// <param name="family"></param>
        /// <param name="value"></param>
        /// <param name="refresh"></param>
        /// <returns></returns>
        private bool ChangeVersionSelected(IFamily family, IRelease value, bool refresh = true)
        {
            // A call made while another is still assigning is refused rather than queued, and a
            // null release counts as nothing selected.
            if (_settingVersion || value == null)
            {
                return false;
            }

            // This is to guard against non-UI thread accessing shared data across the CLI at the same time, we 
            // should always be able to set the releases wihout a thread-stomp issue. 
            _settingVersion = true;
            // Any exception from assigning ReleaseSelected is swallowed and reported as false, so
            // the caller tries the next candidate release.
            try
            {
                family.ReleaseSelected = value;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Cleared in finally so a throwing setter never leaves the flag stuck and blocks
                // every later selection.
                _settingVersion = false;
            }
        }

        /// <summary>
        /// Common low-level of installing everything... we don't care about resolving dependencies, we need to assample 
        /// everything that is compatiable to be installed into the environment. 
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="env"></param>
        private void _core(CommandOutput rc, IEnvironmentInfo env)
        {
            // Each stack gets it's own installer engine; just as we do in UI, so I'm buliding a new one here rather than cache / sharing another.
            IInstallerEngine installerEngine = _app.CreateInstallerEngine();

            // Retrieve the global environment as a collection of families, and assemble list of familes to install. 
            Guid envId = env.Id;
            // The environment is looked up again by Id in this engine's own context, because the
            // recorder's instance belongs to a different context.
            IEnvironmentInfo currentEnv = installerEngine.ActiveContext.Environments[envId];
            // SetEnvironment must succeed before Families is read, since the family list reflects
            // the environment the engine is set to.
            installerEngine.SetEnvironment(currentEnv).ThrowIfFailure();
            // Only families that are compatible, have no pending action and nothing installed are
            // taken; ordering by DependencyDepth puts shallower families first.
            List<IFamily> families = installerEngine.ActiveContext.Families
                                                    .Where(f => f.FamilyCompatible)
                                                    .Where(f => f.Action == InstallerAction.None && f.ReleaseInstalled == null)
                                                    .OrderBy(f => f.DependencyDepth).ToList();

            // select versions to install.

            List<IFamily> noSelections = new List<IFamily>();
            foreach (var family in families)
            {
                bool someSelected = false;

                // Candidates are tried in the order GetBestReleasesToInstall returns them, and the
                // first one that can be selected is kept.
                foreach (var release in family.GetBestReleasesToInstall().ToList())
                {
                    if (ChangeVersionSelected(family, release))
                    {
                        someSelected = true;
                        break;
                    }
                }

                if (!someSelected)
                {
                    noSelections.Add(family);
                }
            }
            // If even one family has no selectable release, nothing is installed and the command
            // prints an error instead of doing a partial install.
            if (noSelections.Any())
            {
                rc.PrintedResults.Add(Cyletec.Mugen.Localization.Cmd2_Simple_ErrorSelectingInstallAll);
                return;
            }

            // Check for addons.

            IFamily addonWithNothing = null;
            foreach (var tls in families)
            {
                // Add-ons are filtered the same way as families: no pending action and nothing
                // installed yet.
                foreach (var addon in tls.AddOns.Where(ao => ao.Action == InstallerAction.None && ao.ReleaseInstalled == null))
                {
                    var bestToInstall = addon.GetBestReleasesToInstall().FirstOrDefault();
                    // An add-on with no candidate release is skipped quietly; only a candidate
                    // that fails to select stops the add-on scan.
                    if (bestToInstall != null)
                    {
                        bool selected = ChangeVersionSelected(addon, bestToInstall);
                        if (!selected)
                        {
                            addonWithNothing = addon;
                            break;
                        }
                    }
                }

                if (addonWithNothing != null)
                {
                    break;
                }
            }

            // An empty installation sequence means no selection produced work, which is reported
            // as no releases available.
            if (!installerEngine.InstallationSequenceByFamily.Any())
            {
                rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.CommandLineUserError,
                    Cyletec.Mugen.Localization.Cmd2_Simple_NoReleasesAvailable));
                return;
            }

            installerEngine.InstallationSequenceByFamily.ForEach(f =>
                rc.PrintedResults.Add($"{string.Format(Cyletec.Mugen.Localization.Cmd2_Simple_Installing, f.Name, f.ReleaseSelected.Version)}"));

            // EULA (if required)
             
            if (!_app.IsEulaAccepted(installerEngine, rc))
                return;

            // Blocks until the whole install finishes so the command returns only after the run
            // completes.
            installerEngine.RunAsync(false).Wait();
        }
    }
}
