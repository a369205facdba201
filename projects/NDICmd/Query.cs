/*
 * Runs a query source looked up by name in the shared QueryHolder and reports through one
 * CommandOutput: the name is recorded, an invalid source ends the command early, and otherwise the
 * result list is stored and printed.
 */
using System.Collections;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using Newtonsoft.Json;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Runs a named query source with its current filter (see 'q?' and 'qe') and prints the
    /// results as JSON.
    /// </summary>
    [FullParticipationWith("CommandLineParser")]
    [NameAlias("q")]
    public sealed class Query
    {
        private readonly QueryHolder _queryHolder;

        public Query(QueryHolder queryHolder)
        {
            _queryHolder = queryHolder;
        }

        public CommandOutput DoCommand(string query_src)
        {
            var rc = new CommandOutput("Query");
            rc.ParametersUsed.Add("query_src", query_src);

            // When this is true, rc goes back with whatever IsQueryInvalid added to it, and the
            // query is not run.
            if (QTSHelper.IsQueryInvalid(_queryHolder, query_src, rc))
            {
                return rc;
            }

            IList results = _queryHolder.GetQueryByName(query_src).GenericQuery(rc);
            rc.ObjectResult = results;
            // A null or empty list prints the localized no-results text instead of an empty JSON
            // array.
            if (results != null && results.Count > 0)
            {
                rc.PrintedResults.Add(JsonConvert.SerializeObject(results, Output.JsonIndentSetting, CommandOutput.JsonSettings));
            }
            else
            {
                rc.PrintedResults.Add(Localization.Cmd2_Q_NoResults);
            }
            return rc;
        }
    }
}
