/*
 * Session-held query source owning a single mxCompats record for the new-environment wizard. The
 * QE command edits that record through IUserEditableFilter.FilterObject. Both query methods return
 * the same held list, so edits appear in the next query and in whatever reads this source by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyletec.DevInterface.CommandlineParser;

namespace Cyletec.DevInterface.CommandLineApp {
    /// <summary>
    /// Creates and holds a Wizard record for creating a new EnvInfo.
    /// Use QE to edit the parameters of it.
    /// Then view it with 'q Wizard:NewEnv*' or view the additional filter parameters with 'q Wizard:NewEnv -?'. As a QuerySourcedByString, this source's behavior 
    /// is controlled by your activity with it, just like the qsrcFiltered objects.
    /// </summary>
    internal sealed class qsrcNewEnvWizard : ITypedQuerySource<mxCompats>, IGenericQuerySource, IUserEditableFilter {

        #region interface IGenericQuerySource
        /// <summary>
        /// Returns the held list itself, not a copy, so callers see the live record.
        /// </summary>
        IList IGenericQuerySource.GenericQuery(CommandOutput co) { return m_current_data; }
        #endregion

        #region interface ITypedQuerySource
        IReadOnlyList<mxCompats> ITypedQuerySource<mxCompats>.Query(CommandOutput co) { return m_current_data; }
        #endregion IGenericQuerySource

        #region interface IUserEditableFilter
        IReadOnlyList<mxFilterPropertyHelp> IUserEditableFilter.FilterPropertyHelp { get { return m_filter_help; } }
        /// <summary>
        /// Reads and replaces element 0. Nothing here adds or removes elements, so the list keeps
        /// exactly one. The setter's cast throws InvalidCastException for a non-mxCompats value.
        /// </summary>
        object IUserEditableFilter.FilterObject { get { return m_current_data[0]; } set { m_current_data[0] = (mxCompats)value; } }
        IGenericQuerySource IUserEditableFilter.Owner { get { return this; } }
        #endregion interface IUserEditableFilter

        #region private static data
        internal const string kName = "Wizard:NewEnv";

        private const string kAbout = 
            "Use the 'QE' command to edit the values. Like the GUI-based wizard for new environments, this data is " +
            "used by the 'EnvMgr CreateFromWizard' command.";

        /// <summary>
        /// Session origin: the data lives in this object and isn't recomputed per command.
        /// </summary>
        DataOriginKind IGenericQuerySource.DataOrigin { get { return DataOriginKind.Session; } }
        string IGenericQuerySource.HelpAboutDataResults { get { return kAbout; } }
        IReadOnlyList<string> IGenericQuerySource.OtherQuerySourcesReliedUpon { get { return QTSHelper.EmptyListOfStrings; } }
        string IGenericQuerySource.QueryName { get { return kName; } }
        Type IGenericQuerySource.ReturnElementType { get { return typeof(mxCompats); } }
        IUserEditableFilter IGenericQuerySource.UserEditableFilter { get { return this; } }

        /// <summary>
        /// Help text shown for the record's editable properties Platforms, Toolset and SDK.
        /// </summary>
        private List<mxFilterPropertyHelp> m_filter_help = new List<mxFilterPropertyHelp>() {
            new mxFilterPropertyHelp() { PropertyName = "Platforms",     HelpAndSuggestions = "Only keeps entries that match any of the strings in this list. If empty, all entries will be discarded. Use values from 'q SW:All:Platforms'.", },
            new mxFilterPropertyHelp() { PropertyName = "Toolset",       HelpAndSuggestions = "Any option not matching the toolset will be removed during the query. If null, all entries will be discarded. Use values from 'q SW:All:ToolSets'.", },
            new mxFilterPropertyHelp() { PropertyName = "SDK",           HelpAndSuggestions = "Any option not matching the name will be removed during the query. If null, all entries will be discarded. Use values from 'q SW:All:SDKs'.", }
        };

        /// <summary>
        /// Starts with one default record, so index 0 is valid from construction.
        /// </summary>
        private List<mxCompats> m_current_data = new List<mxCompats>() { new mxCompats() { } };
        
        #endregion private static data
    }

}
