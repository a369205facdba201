/*
 * Builds help for one named query. After the name passes validation, it gathers the query's id,
 * its description of the results and the queries it relies on. When the query has a user-editable
 * filter, it also adds a default instance of the filter type and help for each property. The same
 * data goes into the CommandOutput twice: as a dynamic object result and as printed text lines.
 */
using Cyletec.DevInterface.CommandlineParser;
using static Cyletec.Mugen.Localization;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Cyletec.DevInterface.CommandLineApp
{
	/// <summary>
	/// Help for all properties
	/// </summary>
	[FullParticipationWith("CommandLineParser")]
	[NameAlias("q?")]
	public sealed class QueryHelp
	{
		private readonly QueryHolder _queryHolder;

		public QueryHelp( QueryHolder queryHolder)
		{
			_queryHolder = queryHolder;
		}

		public CommandOutput DoCommand(string query_src)
		{
			CommandOutput ret = new CommandOutput("QueryHelp");
			((IDictionary<string, object>)ret.ParametersUsed).Add(nameof(query_src), query_src);

			// An invalid name ends the command here, and ret is returned as the helper left it.
			if (QTSHelper.IsQueryInvalid(_queryHolder, query_src, ret))
			{//check if the request is a valid one
				return ret;
			}

			IGenericQuerySource queryByName = _queryHolder.GetQueryByName(query_src);

			bool canFilter = queryByName.UserEditableFilter != null;


			dynamic help = new System.Dynamic.ExpandoObject();

			help.query_id = queryByName.QueryName;
			help.AboutDataResults = queryByName.HelpAboutDataResults;
			help.ReliesUpon = queryByName.OtherQuerySourcesReliedUpon;

			if (canFilter)
			{
				dynamic filter = new System.Dynamic.ExpandoObject();
				// A fresh instance built with the parameterless constructor of the filter's
				// runtime type shows the filter's shape with default values, not the query's
				// current filter values.
				var v=queryByName.UserEditableFilter.FilterObject.GetType().GetConstructor(System.Type.EmptyTypes).Invoke(null);
				filter.Structure= v;
				filter.PropertyHelp = queryByName.UserEditableFilter.FilterPropertyHelp;
				help.Filter = filter;
			}
			else
			{
				// In the object result, false marks a query that has no editable filter.
				help.Filter = false;
			}
			ret.ObjectResult = help;
			List<string> output = ret.PrintedResults;
			output.Add(string.Format("\"NDICmd Q {0}\"", help.query_id));
			output.Add(string.Empty);
			output.Add(string.Format("{0}", help.AboutDataResults));
			if (canFilter)
			{
				output.Add(string.Empty);
				output.Add(Cmd2_QHelp_Info1);
				output.Add(Cmd2_QHelp_Info2);
				output.Add(string.Empty);
				var json = JsonConvert.SerializeObject(help.Filter.Structure, Output.JsonIndentSetting, CommandOutput.JsonSettings);
				// output and ret.PrintedResults are the same list, so the JSON lands in order
				// between the surrounding lines.
				ret.PrintedResults.Add(json);

				output.Add(string.Empty);
				output.Add(Cmd2_QHelp_Info3);
				output.Add(string.Empty);
				foreach (var property in help.Filter.PropertyHelp)
				{
					output.Add(string.Format(" * {0}: {1}", property.PropertyName, property.HelpAndSuggestions));
					// Allowed values are listed only when the property restricts them.
					if (property.OnlyAllowedValues.Count>0)
					{
						output.Add(Cmd2_QHelp_Info4);
						output.Add($"   ---");
						foreach (var allowedvalue in property.OnlyAllowedValues)
						{
						output.Add(string.Format("     - {0}", allowedvalue));
						}
					}
					output.Add(string.Empty);
				}
				output.Add(string.Empty);
			}

			output.Add(string.Empty);

			return ret;
		}

	}
}
