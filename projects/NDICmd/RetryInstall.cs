/*
 * Retries a failed installation for one environment. It looks the environment up, turns away
 * missing ones, and asks a fresh installer engine for its recovery state. Only a pending install
 * goes on, after the EULA check, and it runs synchronously. Problems are returned as reports in
 * the CommandOutput rather than thrown.
 */
using Cyletec.Mugen;
using Cyletec.DevInterface.CommandlineParser;
using System;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class RetryInstall
    {
        /// <summary>
        /// Used for the environment lookup, creating the installer engine and the EULA check.
        /// </summary>
        private readonly IApplication _app;

        public RetryInstall(IApplication app)
        {
            _app = app;
        }

        public CommandOutput DoCommand(string envname = null)
        {
            CommandOutput rc = new CommandOutput("Retry previous failed installations for an environment (if any)");
            // envname is recorded in ParametersUsed even when it is null.
            rc.ParametersUsed.Add("envname", envname);

            IEnvironmentInfo env = CommandUtils.FindEnvironment(_app, rc, envname, true);
            // When FindEnvironment returns null, rc goes back as it stands and nothing is
            // installed; FindEnvironment and the IsMissing check sit outside the try below.
            if (env != null)
            {
                // A missing environment is turned away here because this command retries failed
                // installs; rebuilding a missing one is done by RebuildMissing.
                if (env.IsMissing)
                {
                    rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.CommandLineUserError,
                                        string.Format(Localization.Cm2_Simple_Environment_Reinstall_Missing, env.Name)));
                    return rc;
                }
                try
                {
                    IInstallerEngine installerEngine = _app.CreateInstallerEngine();
                    // The environment is set before TrySetRecovery so that the recovery state is
                    // read for this environment.
                    installerEngine.SetEnvironment(env);
                    // Only PendingInstall goes on to install; every other state adds a report, and the
                    // recovered path is never used here.
                    switch (installerEngine.TrySetRecovery(out string path))
                    {
                    case InstallationRecoveryState.PendingInstall:
                        // If the EULA is not accepted, nothing is installed and this method adds
                        // no report of its own.
                        if (_app.IsEulaAccepted(installerEngine, rc))
                        {
                            // Wait blocks until the install ends; a failure surfaces as an
                            // AggregateException, which the catch below turns into a report.
                            installerEngine.RunAsync(false).Wait();
                        }
                        break;

                    case InstallationRecoveryState.InternalError:
                        rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.CommandLineUserError,
                                                            string.Format(Localization.Cmd2_Simple_Environment_Recovery_Not_Possible, env.Name)));
                        break;

                    case InstallationRecoveryState.ManifestMiss:
                        rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.CommandLineUserError,
                                                            string.Format(Localization.Cmd2_Simple_Manifest_Miss, env.Name)));
                        break;

                    // Any state not named above, including ones added later, is reported as the
                    // environment not being archived.
                    default:
                        rc.Reports.Add(new ErrorTextAndHelp(ProblemSeverity.CommandLineUserError,
                                                            string.Format(Localization.Cmd2_Simple_Environment_Not_Archived, env.Name)));
                        break;
                    }
                }
                catch (Exception e)
                {
                    // Any exception from engine creation, recovery or install becomes a report,
                    // and rc is still returned.
                    rc.Reports.Add(new ErrorTextAndHelp(e));
                }
            }

            return rc;
        }
    }
}
