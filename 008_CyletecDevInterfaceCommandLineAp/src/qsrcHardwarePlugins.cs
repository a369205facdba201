/*
 * Lists the hardware platforms that the shared hardware engine supports as mxHardwarePlugin
 * entries, optionally narrowed by a name filter. One instance acts as the typed query source, the
 * generic query source and its own editable filter, so a filter set through FilterObject applies
 * to every later Query or GenericQuery call. The device query fetches this source by name and
 * starts device discovery once per plugin it returns.
 */
using Cyletec.DevInterface.CommandlineParser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// This query locates all available plugins that support hardware management in NDI.
    /// </summary>
    internal sealed class qsrcHardwarePlugins : ITypedQuerySource<mxHardwarePlugin>, IGenericQuerySource, IUserEditableFilter
    {
        /// <summary>
        /// Filter state shared by both query entry points; the FilterObject setter replaces it as a
        /// whole.
        /// </summary>
        private mxHardwarePlugin m_filter = new mxHardwarePlugin();

        private List<mxFilterPropertyHelp> m_filter_help = new List<mxFilterPropertyHelp>()
        {
            new mxFilterPropertyHelp()
            {
                PropertyName="Name",
                HelpAndSuggestions="This is typically the hardware platform that a plugin supports. Any data sources not matching the filter will be removed during the query. If null, no name-based filtering occurs."
            }
        };

        /// <summary>
        /// Other sources look this query up by this name, so it must stay equal to the plugin query
        /// name the device query uses.
        /// </summary>
        private const string kName = "HW:Plugins";

        /// <summary>
        /// Builds one entry per key/value pair of SupportedPlatforms, then applies the filter if it
        /// is set.
        /// </summary>
        private List<mxHardwarePlugin> _query(CommandOutput co)
        {
            // Retrieve supported platforms from NDI's hardware engine
            var ret = GlobalAppState.HardwareEngine.SupportedPlatforms.Select(p => new mxHardwarePlugin(p.Key, p.Value));

            string name_filter = string.Empty;
            // An empty or whitespace-only Name means no filtering, so every supported platform is
            // returned.
            if (!string.IsNullOrWhiteSpace(m_filter.Name))
            {
                name_filter += string.Format("name = {0} ", m_filter.Name);
                ret = ret.Where(entry => NDICmdUtils.MatchPattern(entry.Name, m_filter.Name)).ToList();
            }            

            // Select is lazy, so without a filter the engine's platform list is only read here.
            return ret.ToList();
        }

        DataOriginKind
            IGenericQuerySource.DataOrigin
        {
            get { return DataOriginKind.DynamicallyDiscovered; }
        }

        string
            IGenericQuerySource.HelpAboutDataResults
        {
            get { return "This query finds the set of NDI-compatible hardware plugins that are available."; }
        }

        System.Collections.Generic.IReadOnlyList<string>
            IGenericQuerySource.OtherQuerySourcesReliedUpon
        {
            // It relies on no other query source, so it can run without any other query running
            // first.
            get { return QTSHelper.EmptyListOfStrings; }
        }

        string
            IGenericQuerySource.QueryName
        {
            get { return kName; }
        }

        Type
            IGenericQuerySource.ReturnElementType
        {
            get { return typeof(mxHardwarePlugin); }
        }

        IUserEditableFilter
            IGenericQuerySource.UserEditableFilter
        {
            get
            {
                return this;
            }
        }

        System.Collections.IList
            IGenericQuerySource.GenericQuery(CommandOutput co)
        {
            return _query(co);
        }

        IReadOnlyList<mxHardwarePlugin>
            ITypedQuerySource<mxHardwarePlugin>.Query(CommandOutput co)
        {
            return _query(co);
        }

        IReadOnlyList<mxFilterPropertyHelp>
            IUserEditableFilter.FilterPropertyHelp
        {
            get
            {
                return this.m_filter_help;
            }                
        }

        object
            IUserEditableFilter.FilterObject
        {
            get
            {
                return this.m_filter;
            }
            set
            {
                // The cast throws InvalidCastException for any value that is not an
                // mxHardwarePlugin.
                this.m_filter = (mxHardwarePlugin)value;
            }
        }

        IGenericQuerySource
            IUserEditableFilter.Owner
        {
            get
            {
                return this;
            }
        }
    }
}
