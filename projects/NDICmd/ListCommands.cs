using Newtonsoft.Json;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    [FullParticipationWith("CommandLineParser")]
    public sealed class ListCommands
    {
        private readonly IRecorder _recorder;
        private readonly QueryHolder _queryHolder;
        private readonly Query _query;

        public ListCommands(IRecorder recorder, QueryHolder queryHolder, Query query)
        {
            _recorder = recorder;
            _queryHolder = queryHolder;
            _query = query;
        }

        /// <summary>
        /// List devices as types, these are meant to be used for identification to pass around further
        /// in the irms-clt, not for specific targetting.
        /// </summary>
        /// <returns></returns>
        public CommandOutput DeviceTypes()
        {
            return _query.DoCommand("HW:Plugins");
        }

        /// <summary>
        /// List devices as instances, these are targetable.
        /// </summary>
        /// <returns>Command Output</returns>
        public CommandOutput Devkits()
        {
            return _query.DoCommand("HW:Devices");
        }

        /// <summary>
        /// List servers.
        /// </summary>
        /// <returns>Command Output</returns>
        public CommandOutput Servers()
        {
            return _query.DoCommand("Manifest:Sources");
        }

        /// <summary>
        /// List the available environments.
        /// </summary>
        /// <returns>Command Output</returns>
        public CommandOutput Environments()
        {
            return _query.DoCommand("Environments");
        }

        /// <summary>
        /// List environments that match the given filter expression.
        /// </summary>
        /// <param name="filter">Expression used as a filter for the list output.</param>
        /// <returns>ICommandOutput object of the filtered query results</returns>
        public CommandOutput Environments(string filter)
        {
            // Perform a search against the IRecorder Environment list to ensure that we have
            // matches to prevent dumping the entire list to the user. The names are matched as the
            // Environments query matches them, so a '*' pattern or /regex/ counts too.
            var environments = _recorder.Environments
                .Where(e => NDICmdUtils.MatchPattern(e.Name, filter));

            // The Environments query is fetched by name from the holder; setting its filter here
            // changes what the later DoCommand call returns.
            var query = _query;
            var environmentsQuery = _queryHolder.GetQueryByName("Environments");
            // The filter is applied only when a name matches; with no match the no-results message
            // is returned without running the Environments query.
            if (environments.Any())
            {
                // This changes the filter on the holder's shared Environments query object, so it
                // can affect later runs of that query in the same process.
                environmentsQuery.UserEditableFilter.FilterObject = new mxEnvironment(filter);
            }
            else
            {
                CommandOutput noMatch = new CommandOutput("List Environments (filter)");
                noMatch.ObjectResult = environments.ToList();
                noMatch.PrintedResults.Add(Cyletec.Mugen.Localization.Cmd2_Q_NoResults);
                return noMatch;
            }

            CommandOutput rc = query.DoCommand("Environments");

            return rc;
        }

        /// <summary>
        /// List compatible families.
        /// </summary>
        /// <returns>Command Output</returns>
        public CommandOutput Families()
        {
            return _query.DoCommand("SW:All:Families");
        }

        /// <summary>
        /// List software releases from a server.
        /// </summary>
        /// <returns>Command Output</returns>
        public CommandOutput Releases()
        {
            return _query.DoCommand("SW:All:Releases");
        }

        /// <summary>
        /// ListRelease from origin
        /// </summary>
        /// <param name="origin">Origin of release:[local||server]</param>
        /// <returns>Command Output, Releases from origin</returns>
        public CommandOutput Releases(string origin)
        {
            CommandOutput rc = new CommandOutput("List Releases (origin)");
            // Origin is compared case-insensitively, so "LOCAL" and "Local" select the same
            // branch.
            if (string.Compare(origin, "local", ignoreCase: true) == 0)
            {
                IList localReleases = _queryHolder.GetQueryByName("SW:Installed:All:Locals").GenericQuery(rc);
                IList globalReleases = _queryHolder.GetQueryByName("SW:Installed:All:Globals").GenericQuery(rc);

                List<mxRelease> rcquery = new List<mxRelease>();
                // The casts assume GenericQuery returns List of mxRelease for these two queries;
                // any other list type throws InvalidCastException here.
                rcquery.AddRange((List<mxRelease>)localReleases);
                rcquery.AddRange((List<mxRelease>)globalReleases);

                // ObjectResult holds the combined list even when it is empty, while the printed
                // output switches to the no-results message.
                rc.ObjectResult = rcquery;

                if (rcquery.Count != 0)
                {
                    string json = JsonConvert.SerializeObject(
                                    rcquery,
                                    Output.JsonIndentSetting, CommandOutput.JsonSettings);
                    rc.PrintedResults.Add(json);
                }
                else
                {
                    rc.PrintedResults.Add(Cyletec.Mugen.Localization.Cmd2_Q_NoResults);
                }
            }
            else if (string.Compare(origin, "server", ignoreCase: true) == 0)
            {
                rc = _query.DoCommand("SW:All:Releases");
            }
            else
            {
                // General error
                rc = new CommandOutput("List Releases (origin)");
                rc.ParametersUsed.Add("origin", origin);
                ErrorTextAndHelp eth = new ErrorTextAndHelp(ProblemSeverity.CommandLineUserError,
                    Cyletec.Mugen.Localization.Cmd2_Simple_Origin_NotRecognized_Error,
                    Cyletec.Mugen.Localization.Cmd2_Simple_Origin_NotRecognized_Help);

                eth.AdditionalInfo.Add(Cyletec.Mugen.Localization.Cmd2_Simple_Origin_Local);
                eth.AdditionalInfo.Add(Cyletec.Mugen.Localization.Cmd2_Simple_Origin_Server);
                rc.Reports.Add(eth);
            }

            return rc;
        }

        /// <summary>
        /// ListRelease from origin w/filter 
        /// </summary>
        /// <param name="origin">Origin of release:[local]</param>
        /// <param name="releaseName">Partial name of a release</param>
        /// <returns>Command Output, Releases from origin</returns>
        public CommandOutput Releases(string origin, string releaseName)
        {
            CommandOutput rc = new CommandOutput("List Releases (origin) (releaseName)");
            if (string.Compare(origin, "local", ignoreCase: true) == 0)
            {
                IList localReleases = _queryHolder.GetQueryByName("SW:Installed:All:Locals").GenericQuery(rc);
                IList globalReleases = _queryHolder.GetQueryByName("SW:Installed:All:Globals").GenericQuery(rc);

                List<mxRelease> rcqueryLocal = new List<mxRelease>();
                rcqueryLocal.AddRange((List<mxRelease>)localReleases);
                rcqueryLocal.AddRange((List<mxRelease>)globalReleases);

                // The release name match is a case-insensitive substring test; "sdk" matches
                // "MySDK-Tools".
                List<mxRelease> rcquery = rcqueryLocal.Where(r =>
                    r.Name.IndexOf(releaseName, StringComparison.InvariantCultureIgnoreCase) >= 0).ToList();
                rc.ObjectResult = rcquery;

                if (rcquery.Count != 0)
                {
                    string json = JsonConvert.SerializeObject(
                                    rcquery,
                                    Output.JsonIndentSetting, CommandOutput.JsonSettings);
                    rc.PrintedResults.Add(json);
                }
                else
                {
                    rc.PrintedResults.Add(Cyletec.Mugen.Localization.Cmd2_Q_NoResults);
                }
            }
            else
            {
                // General error
                rc = new CommandOutput("List Releases (origin)");
                rc.ParametersUsed.Add("origin", origin);
                ErrorTextAndHelp eth = new ErrorTextAndHelp(ProblemSeverity.CommandLineUserError,
                    Cyletec.Mugen.Localization.Cmd2_Simple_Origin_NotRecognized_Error,
                    Cyletec.Mugen.Localization.Cmd2_Simple_Origin_NotRecognized_Help);

                eth.AdditionalInfo.Add(Cyletec.Mugen.Localization.Cmd2_Simple_Origin_Local);
                eth.AdditionalInfo.Add(Cyletec.Mugen.Localization.Cmd2_Simple_Origin_Server);
                rc.Reports.Add(eth);
            }

            return rc;
        }

        /// <summary>
        /// List Platforms
        /// </summary>
        /// <returns>Command Output</returns>
        public CommandOutput Platforms()
        {
            return _query.DoCommand("SW:All:Platforms");
        }

        /// <summary>
        /// List Bundles
        /// </summary>
        /// <returns>Command Output</returns>
        public CommandOutput Bundles()
        {
            return _query.DoCommand("SW:All:Bundles");
        }
    }
}
