/*
 * Extension methods on IApplication that check for and apply updates through an installer engine
 * obtained from the current session. UpdateEnvironment and CheckEnvironmentForUpdates each get
 * their own engine from CreateInstallerEngine. Each can swap an environment that came from the
 * recorder for the engine's environment of the same name. UpdateEnvironment fetches the available
 * updates, checks license terms with IsEulaAccepted and then runs the engine. Messages are added
 * to the caller's CommandOutput.PrintedResults instead of being thrown.
 */
using Cyletec.Mugen;
using Cyletec.DevInterface.CommandlineParser;
using System.Linq;
using System.Threading.Tasks;
using Cyletec.Mugen.Extensions;
using System.Collections.Generic;
using System;
using Unity;


namespace Cyletec.DevInterface.CommandLineApp
{
    public static class ApplicationExtensions
    {
        /// <summary>
        /// Returns false only when a pending release needs terms and the context does not
        /// auto-accept them. With auto-accept, the name and terms of each such release are printed
        /// and the method returns true.
        /// </summary>
        public static bool IsEulaAccepted(this IApplication appServices, IInstallerEngine ie, CommandOutput rc)
        {
            IApplicationContext appContext = appServices.Services.Resolve<IApplicationContext>();
            IRecorderService recorder = appServices.Services.Resolve<IRecorderService>();
            // Only families with a pending action count. Their selected release must have
            // non-empty EULA text, and releases the recorder reports as installed anywhere are
            // dropped; the cast supplies IsGlobal for that lookup.
            List<IRelease> toAcceptEULA = ie.ActiveContext.Families.Where((IFamily f) => f.Action != InstallerAction.NoAction).Select((IFamily f) => f.ReleaseSelected).Where((IRelease r) => !String.IsNullOrEmpty(r.EULA)).Where((IRelease r) => !recorder.IsInstalledAnywhere(r.Id, ((Cyletec.NDI.Common.Models.IRelease)r).IsGlobal)).ToList();
            if (toAcceptEULA.Any())
            {
                if (!appContext.AutoAcceptLicenseTerms)
                {
                    rc.PrintedResults.Add(Localization.Cmd2_Simple_TermsNotAccepted);
                    return false;
                }
                else
                {
                    foreach (IRelease r in toAcceptEULA)
                    {
                    
                        rc.PrintedResults.Add(String.Format(Localization.Cm2_Simple_TermsAccepted, r.Name, r.EULA));
                    }
                }
            }
            return true;
        }

        public static async Task<bool> UpdateEnvironment(this IApplication app, CommandOutput rc, IEnvironmentInfo env, bool data_is_from_recorder)
        {
            IInstallerEngine ie = app.CreateInstallerEngine();

            if (data_is_from_recorder)
            {
                var _env = env;

                // Matches by Name against the engine's own environments so later calls use the
                // engine's object. FirstOrDefault yields null when no name matches.
                env = ie.ActiveContext.Environments.Where(ex => ex.Name == _env.Name).FirstOrDefault();
            }

            UpdateService us = new UpdateService(ie, app.Services.Resolve<IApplicationContext>());

            try
            {

                // Get the available updates
                List<IRelease> available_releases = (await us.GetAvailableUpdatesAsync(env, true)).ToList();

                // Select them
                if (available_releases != null && available_releases.Any())
                {
                    List<IFamily> selected_families = available_releases.Select(r => r.Family).ToList();
                    var other_families = ie.ActiveContext.Families.Where(fam => fam.Action != InstallerAction.NoAction).Except(selected_families);
                    selected_families.AddRange(other_families);
                }

                // Make sure Eula's are accepted
                if (!app.IsEulaAccepted(ie, rc))
                {
                    // A refused EULA still returns true. IsEulaAccepted has already added the
                    // refusal message to rc, and RunAsync is never reached.
                    return true; // EULA needed but not accepted
                }

                // Execute the Update
                await ie.RunAsync(false);
                return true;
            }
            catch (UpdateNotPossibleException ex)
            {

                // Comma-joins the installed release name of each family carried by the exception,
                // so two families give "A,B". This path also returns true.
                string __s = String.Format(Localization.Errors_IncompatibleReleasesAlreadyInstalledOnUpdate,
                                string.Join(",", ex.Families.Select(f => f.ReleaseInstalled.Name).ToArray()));

                rc.PrintedResults.Add(__s);

                return true;
            }
        }



        /// <summary>
        /// Returns 1 when any installed release has an upgrade and 0 otherwise, not the number of
        /// updates. For example, three eligible releases print a header saying 3, then three
        /// version lines, and the method returns 1.
        /// </summary>
        public static int CheckEnvironmentForUpdates(this IApplication app, CommandOutput rc, IEnvironmentInfo env, bool data_is_from_recorder)
        {
            IInstallerEngine ie = app.CreateInstallerEngine();

            int updates_available = 0;
            if (data_is_from_recorder)
            {
                var _env = env;
                env = ie.ActiveContext.Environments.Where(ex => ex.Name == _env.Name).FirstOrDefault();
                // A recorder environment with no matching name returns 0 before SetEnvironment is
                // called.
                if (env == null)
                {
                    return updates_available;
                }
            }
            ie.SetEnvironment(env);

            // This lazy query is enumerated twice, once by Count and once by the loop below. Null
            // releases and null families are filtered out rather than causing errors.
            var eligible = env.InstalledReleases.Where(r => r != null && r.Family != null && r.Family.IsUpgradeAvailable());
            var count = eligible.Count();
            
            if ( count > 0)
            {
                updates_available++;

                String s = String.Format("There are {0} updates available for: {1}", count, env.GetInstallationPath());
                rc.PrintedResults.Add(s);

                foreach (var cs in eligible)
                {
                    var fam = cs.Family;
                    
                    String _s = String.Format("   * {0}: from [v{1}] to [v{2}]", fam.Name, cs.Version, fam.LatestRelease.Version);
                    rc.PrintedResults.Add(_s);
                }

            }
            return updates_available;
        }
        
        /// <summary>
        /// Resolves the session manager from the application's container and lets its Current
        /// session create the engine, passing null.
        /// </summary>
        public static IInstallerEngine CreateInstallerEngine(this IApplication app)
        {
            var ss = app.Services.Resolve<ISessionManager>();
            
            return ss.Current.CreateInstallerEngine(null);
        }
    }
}
