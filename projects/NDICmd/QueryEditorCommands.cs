using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Cyletec.Mugen;
using Cyletec.DevInterface.CommandlineParser;

#pragma warning disable CA1822
namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Filter editing commands; each one validates the source name, then checks that the source
    /// permits filter interaction, before touching its filter.
    /// </summary>
    [FullParticipationWith("CommandLineParser")]
    [NameAlias("qe")]
    public sealed class QueryEditorCommands
    {
        private readonly QueryHolder _queryHolder;

        public QueryEditorCommands(QueryHolder queryHolder)
        {
            _queryHolder = queryHolder;
        }

        /// <summary xml:lang="en">
        /// Echo the filter settings currently in place for the query source.
        /// <para>Use: "query_edit_echo qedit_query_src".</para>
        /// </summary>
        /// <param name="query_src">The named Source to perform the action on.</param>
        public CommandOutput Echo(string query_src)
        {
            var result = new CommandOutput("QueryEditor.Echo");
            result.ParametersUsed.Add("query_src", query_src);

            if (QTSHelper.IsQueryInvalid(_queryHolder, query_src, result))
            {
                return result;
            }

            // Checked only after the name is known to be valid, because this call looks the source
            // up by name as well.
            if (!QTSHelper.CanProceedWithFilterInteraction(_queryHolder, query_src, result))
            {
                return result;
            }

            IGenericQuerySource querySrc = _queryHolder.GetQueryByName(query_src);

            object filter = (querySrc).UserEditableFilter.FilterObject;
            result.ObjectResult = filter;

            string resultAsText = JsonConvert.SerializeObject(filter,
                Output.JsonIndentSetting, CommandOutput.JsonSettings);

            result.PrintedResults.Add(resultAsText);
            return result;
        }

        /// <summary xml:lang="en">
        /// Reinitialize the Query Editor with default values.
        /// <para>Use: "query_edit_defaults qedit_query_src".</para>
        /// </summary>
        /// <param name="query_src">The named Source to perform the action on.</param>
        public CommandOutput Defaults(string query_src)
        {
            var result = new CommandOutput("QueryEditor.Defaults");
            result.ParametersUsed.Add("query_src", query_src);

            if (QTSHelper.IsQueryInvalid(_queryHolder, query_src, result))
            {
                return result;
            }

            if (!QTSHelper.CanProceedWithFilterInteraction(_queryHolder, query_src, result))
            {
                return result;
            }

            IGenericQuerySource querySrc = _queryHolder.GetQueryByName(query_src);

            // Needs a public parameterless constructor on the filter's runtime type; without one
            // GetConstructor returns null and the Invoke call throws.
            object defaultFilter = querySrc.UserEditableFilter.FilterObject.GetType().GetConstructor( Type.EmptyTypes).Invoke(null);
            querySrc.UserEditableFilter.FilterObject = defaultFilter;

            result.PrintedResults.Add(string.Format(Localization.Cmd2_QE_FilterReset, query_src));
            // Blank line separating the reset message from the JSON dump.
            result.PrintedResults.Add(string.Empty);

            string defaultFilterText = JsonConvert.SerializeObject(defaultFilter,
                Output.JsonIndentSetting, CommandOutput.JsonSettings);

            result.PrintedResults.Add(defaultFilterText);
            result.ObjectResult = defaultFilter;
            return result;
        }

        /// <summary xml:lang="en">
        /// Load a source definition from a JSON-format file on disk.
        /// <para>Use: "query_edit_load qedit_query_src json_filename".</para>
        /// </summary>
        /// <param name="query_src">The named Source to perform the action on.</param>
        /// <param name="json_filename">Path to file with filter definition.</param>
        public CommandOutput Load(string query_src, string json_filename)
        {
            var result = new CommandOutput("QueryEditor.Load");
            result.ParametersUsed.Add("query_src", query_src);
            result.ParametersUsed.Add("json_filename", json_filename);

            if (QTSHelper.IsQueryInvalid(_queryHolder, query_src, result))
            {
                return result;
            }

            if (!QTSHelper.CanProceedWithFilterInteraction(_queryHolder, query_src, result))
            {
                return result;
            }

            IGenericQuerySource querySrc = _queryHolder.GetQueryByName(query_src);

            object currentFilter = querySrc.UserEditableFilter.FilterObject;

            try
            {
                JsonSerializerSettings settings = new();

                // Unknown JSON members are an error for fixed filter classes, so a misspelt key is
                // reported instead of silently dropped. Dynamic filters have no fixed member list,
                // so they accept any key.
                if (currentFilter is not IDynamicMetaObjectProvider)
                {
                    settings.MissingMemberHandling = MissingMemberHandling.Error;
                }

                // Deserialises to the current filter's runtime type, so the loaded object keeps
                // the same class as the filter it replaces.
                object loadedFilter = JsonConvert.DeserializeObject(File.ReadAllText(json_filename),
                    currentFilter.GetType(),
                    settings);

                // The filter is replaced only after deserialisation succeeds, so a bad file leaves
                // the old filter in place.
                querySrc.UserEditableFilter.FilterObject = loadedFilter;

                result.ObjectResult = loadedFilter;
            }
            catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
            {
                string txt = e.Message;
                string help = Localization.Cmd2_GS_FileNotFound_Help;

                var errmsg = new ErrorTextAndHelp(ProblemSeverity.Error, txt, help);
                result.Reports.Add(errmsg);
                return result;
            }

            result.PrintedResults.Add(string.Format(Localization.Cmd2_GS_FileLoaded_Ok, json_filename));

            return result;
        }

        /// <summary xml:lang="en">
        /// Save a source definition to a JSON-format file on disk.
        /// <para>Use: "query_edit_save qedit_query_src json_filename".</para>
        /// </summary>
        /// <param name="query_src">The named Source to perform the action on.</param>
        /// <param name="json_filename">Path to output file.</param>
        public CommandOutput Save(string query_src, string json_filename)
        {
            var result = new CommandOutput("QueryEditor.Save");
            result.ParametersUsed.Add("query_src", query_src);
            result.ParametersUsed.Add("json_filename", json_filename);

            if (QTSHelper.IsQueryInvalid(_queryHolder, query_src, result))
            {
                return result;
            }

            if (!QTSHelper.CanProceedWithFilterInteraction(_queryHolder, query_src, result))
            {
                return result;
            }

            IGenericQuerySource querySrc = _queryHolder.GetQueryByName(query_src);

            object currentFilter = querySrc.UserEditableFilter.FilterObject;

            try
            {
                // Always indented on disk so the file stays readable, whatever the console indent
                // setting is.
                string filterText = JsonConvert.SerializeObject(currentFilter,
                    Formatting.Indented, CommandOutput.JsonSettings);

                File.WriteAllText(json_filename, filterText, System.Text.Encoding.UTF8);
            }
            catch (Exception e)
            {
                string txt = e.Message;
                string help = Localization.Cmd2_GS_FileSaveException_Help;

                var errmsg = new ErrorTextAndHelp(ProblemSeverity.Error, txt, help);
                result.Reports.Add(errmsg);
                return result;
            }

            result.PrintedResults.Add(string.Format(Localization.Cmd2_GS_FileSaved_Ok, json_filename));

            return result;
        }

        /// <summary xml:lang="en">Set a value on a source's filter.
        /// <para>Use: "query_edit_set qedit_query_src, property_name, value".</para>
        /// </summary>
        /// <param name="query_src">The named Source to perform the action on.</param>
        /// <param name="property_name">Name of the value to set.</param>
        /// <param name="value">Value to apply.</param>
        public CommandOutput SetProp(string query_src, string property_name, string value)
        {
            var result = new CommandOutput("QueryEditor.SetProp");
            result.ParametersUsed.Add("query_src", query_src);
            result.ParametersUsed.Add("property_name", property_name);
            result.ParametersUsed.Add("value", value);

            if (QTSHelper.IsQueryInvalid(_queryHolder, query_src, result))
            {
                return result;
            }

            if (!QTSHelper.CanProceedWithFilterInteraction(_queryHolder, query_src, result))
            {
                return result;
            }

            IGenericQuerySource querySrc = _queryHolder.GetQueryByName(query_src);

            // SetProp :
            // a. Look up the prop on the class and find it.
            // b. If it is of enum type, coerce the text to the enum, dump the list of valid values if
            //    can't coerce, skip the set if we can't.
            // c. Otherwise convert the text to the type of the prop.
            // Give the user feedback on what has happened - did we find the prop and
            // set it?
            object queryFilter = querySrc.UserEditableFilter.FilterObject;
            Type filterType = queryFilter.GetType();

            // IgnoreCase lets users type property names in any case, for example "region" matches
            // "Region".
            var bindFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            PropertyInfo property = filterType.GetProperty(property_name, bindFlags);

            if (property is null)
            {
                string txt = string.Format(Localization.Cmd2_SetGS_BadPropName_Error, property_name, query_src);
                string help = Localization.Cmd2_QE_FilterValues_Help;

                var errmsg = new ErrorTextAndHelp(ProblemSeverity.Error, txt, help);
                result.Reports.Add(errmsg);
                return result;
            }
            
            object newValue;

            Type propType = property.PropertyType;
            bool isEnum = propType.IsEnum;
            // For a nullable property, for example int?, the value is converted to the underlying
            // type, int, because Convert.ChangeType cannot target Nullable<T> directly.
            bool isNullable = Nullable.GetUnderlyingType(propType) is not null;

            if (isEnum || isNullable)
            {
                try
                {
                    if (isNullable)
                    {
                        propType = Nullable.GetUnderlyingType(propType)!;
                    }
                    // Enum parsing ignores case, so "red" matches Red. A nullable enum is
                    // unwrapped first, so it still goes through Enum.Parse.
                    newValue = propType.IsEnum
                        ? Enum.Parse(propType, value, true)
                        : Convert.ChangeType(value, propType);
                }
                catch
                {
                    string txt = string.Format(Localization.Cmd2_SetGS_CantCoerce_Error, value, property_name);
                    string help = Localization.Cmd2_SetGS_CantCoerce_Help;

                    var errmsg = new ErrorTextAndHelp(ProblemSeverity.Error, txt, help);
                    if (propType.IsEnum)
                    {
                        // Listing the valid enum names gives the user the accepted choices after a
                        // bad value.
                        errmsg.AdditionalInfo.AddRange(Enum.GetNames(propType));
                    }

                    result.Reports.Add(errmsg);
                    return result;
                }
            }
            else
            {
                // Conversion failures here are not caught and propagate to the caller, unlike the
                // enum and nullable path above.
                newValue = Convert.ChangeType(value, propType);
            }

            property.SetValue(queryFilter, newValue);

            result.PrintedResults.Add(string.Format(Localization.Cmd2_QE_FilterValue_Set, property_name, value));

            result.ObjectResult = queryFilter;
            return result;                
        }


        /// <summary xml:lang="en">Clear a value from a source's filter back to its default state.
        /// <para>Use: "set_query_filter_prop_remove qedit_query_src, property_name".</para>
        /// </summary>
        /// <param name="query_src">The named Source to perform the action on.</param>
        /// <param name="property_name">Name of the value to clear.</param>
        public CommandOutput ClearProp(string query_src, string property_name)
        {
            var result = new CommandOutput("QueryEditor.ClearProp");
            result.ParametersUsed.Add("query_src", query_src);
            result.ParametersUsed.Add("property_name", property_name);

            if (QTSHelper.IsQueryInvalid(_queryHolder, query_src, result))
            {
                return result;
            }

            if (!QTSHelper.CanProceedWithFilterInteraction(_queryHolder, query_src, result))
            {
                return result;
            }

            // ClearProp :
            // a. Look up the prop on the class and find it.
            // b. if it is collection type, set it to an empty collection of that type,
            //    otherwise set it to null.
            // Give the user feedback on what has happened - did we find the prop and
            // clear it?
            IGenericQuerySource querySrc = _queryHolder.GetQueryByName(query_src);

            object queryFilter = querySrc.UserEditableFilter.FilterObject;
            Type filterType = queryFilter.GetType();

            var bindFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            PropertyInfo prop = filterType.GetProperty(property_name, bindFlags);

            if (prop is null)
            {
                string txt = string.Format(Localization.Cmd2_SetGS_BadPropName_Error, property_name, query_src);
                string help = Localization.Cmd2_QE_FilterValues_Help;

                var errmsg = new ErrorTextAndHelp(ProblemSeverity.Error, txt, help);
                result.Reports.Add(errmsg);
                return result;
            }

            object newValue = null;

            // Any IEnumerable counts as a collection, which includes string; string has no
            // parameterless constructor, so a string property still ends up null.
            if (prop.PropertyType.GetInterface("IEnumerable", true) is not null)
            {
                // A collection type without a parameterless constructor, such as an interface
                // type, falls back to null through the null-conditional call.
                newValue = prop.PropertyType.GetConstructor(Type.EmptyTypes)?.Invoke(null);
            }

            prop.SetValue(queryFilter, newValue);

            result.PrintedResults.Add(string.Format(Localization.Cmd2_QE_FilterValue_Reset, property_name));

            result.ObjectResult = queryFilter;
            return result;
        }

        /// <summary xml:lang="en">Add a value to a source's filter.
        /// <para>Use: "add_to_query_filter_prop qedit_query_src, property_name, value"</para>
        /// </summary>
        /// <param name="query_src">The named Source to perform the action on.</param>
        /// <param name="property_name">Name of the value to add to.</param>
        /// <param name="value">Value to add.</param>
        public CommandOutput AddToProp(string query_src, string property_name, string value)
        {
            var result = new CommandOutput("QueryEditor.AddToProp");
            result.ParametersUsed.Add("query_src", query_src);
            result.ParametersUsed.Add("property_name", property_name);
            result.ParametersUsed.Add("value", value);

            if (QTSHelper.IsQueryInvalid(_queryHolder, query_src, result))
            {
                return result;
            }

            if (!QTSHelper.CanProceedWithFilterInteraction(_queryHolder, query_src, result))
            {
                return result;
            }

            IGenericQuerySource querySrc = _queryHolder.GetQueryByName(query_src);

            object queryFilter = querySrc.UserEditableFilter.FilterObject;
            Type filterType = queryFilter.GetType();

            var bindFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            PropertyInfo prop = filterType.GetProperty(property_name, bindFlags);

            if (prop == null)
            {
                string txt = string.Format(Localization.Cmd2_SetGS_BadPropName_Error, property_name, query_src);
                string help = Localization.Cmd2_QE_FilterValues_Help;

                var errmsg = new ErrorTextAndHelp(ProblemSeverity.Error, txt, help);
                result.Reports.Add(errmsg);
                return result;
            }

            // Only IList supports Add, so other collection types are rejected here.
            bool isList = prop.PropertyType.GetInterface("IList", true) is not null;

            if (!isList)
            {
                string txt = string.Format(Localization.Cmd2_QE_FilterValue_NotList_Error, property_name, query_src);
                string help = Localization.Cmd2_QE_FilterValues_Help;

                var errmsg = new ErrorTextAndHelp(ProblemSeverity.Error, txt, help);
                result.Reports.Add(errmsg);
                return result;
            }

            // The list is changed in place, so it must already be non-null; after ClearProp on a
            // list with no default constructor the value is null and Add throws. The raw string is
            // added, so a typed list rejects it unless its elements accept strings.
            var valList = (IList)prop.GetValue(queryFilter);
            valList.Add(value);

            result.PrintedResults.Add(string.Format(Localization.Cmd2_QE_FilterValue_Added, property_name, value));

            result.ObjectResult = queryFilter;
            return result;
        }
    }
}
