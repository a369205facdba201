using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Cyletec.DevInterface.CommandlineParser;

#pragma warning disable CA1822
namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Command class found by the parser; each public method is a command whose parameter names
    /// become the argument names shown to the user.
    /// </summary>
    [FullParticipationWith("CommandLineParser")]
    [NameAlias("qts")]
    public sealed class QueryThenSet
    {
        private readonly QueryHolder _queryHolder;

        public QueryThenSet(QueryHolder queryHolder)
        {
            _queryHolder = queryHolder;
        }

        /// <summary xml:lang="en">Query a data source and dump the results to a data storage target.
        /// <para>Use 'query_then_set qsrc, qtgt' to query any QSrc defined with the 'set_query' command,
        /// and take those results and dump them into the named storage target, made up
        /// of StorageTargets defined with the 'set_target' command.
        /// </para>
        /// <para> The query takes any values or filters set on the query object with the commands
        /// set_query_filter, add_to_query_filter_prop, and remove_query_filter_prop.
        /// </para>
        /// </summary>
        /// <param name="query_src">The name of the source to query.</param>
        /// <param name="storage_target">The target to dump the query to.</param>
        public CommandOutput DoCommand(string query_src, string storage_target)
        {
            var result = new CommandOutput("QueryThenSet");
            result.ParametersUsed.Add("query_src", query_src);
            result.ParametersUsed.Add("storage_target", storage_target);

            // The source name is checked before the target name, so when both are wrong only the
            // source error is reported.
            if (QTSHelper.IsQueryInvalid(_queryHolder, query_src, result))
            {
                return result;
            }

            if (QTSHelper.IsTargetInvalid(_queryHolder, storage_target, result))
            {
                return result;
            }

            // At this point, we should have a valid query and a valid storage target.
            IGenericQuerySource querySrc = _queryHolder.GetQueryByName(query_src);

            // The query is run in full before the target is looked up; a target that rejects the
            // data does not stop the query from running.
            IList results = querySrc.GenericQuery(result);

            IGenericStorageTarget target = _queryHolder.GetTargetByName(storage_target);

            if (target.PushDataToTarget(results, result))
            {
                result.ObjectResult = target.CurrentUntypedData;
            }
            else 
            {
                // On a failed push ObjectResult is the boolean false instead of the target's data,
                // so callers have to check the type.
                result.ObjectResult = false;
            }

            // The target's current data is printed even when the push failed, so whatever the
            // target already held still appears in the output.
            if (target.CurrentUntypedData.Count > 0)
            {
                string targetResults = JsonConvert.SerializeObject(target.CurrentUntypedData,
                    Output.JsonIndentSetting, CommandOutput.JsonSettings);

                result.PrintedResults.Add(targetResults);
            }

            return result;
        }
    }
}
