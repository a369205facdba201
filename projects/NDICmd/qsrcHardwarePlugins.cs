/*
 * Lists the engine's supported platforms as mxHardwarePlugin rows, each pairing a platform name
 * with its Guid, under the query name HW:Plugins. It relies on no other query, and its
 * user-editable filter narrows rows by name pattern. The device query looks this source up by that
 * name to learn which platforms to run discovery for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Query Source that asks the plugin system about what is supported.
    /// </summary>
    public sealed class qsrcHardwarePlugins : ITypedQuerySource<mxHardwarePlugin>, IGenericQuerySource, IUserEditableFilter
    {
        #region Privates

        /// <summary>
        /// The device query looks up this source by this exact string.
        /// </summary>
        const string kName = "HW:Plugins";

        readonly IHardwareEngine _hardwareEngine;

        /// <summary>
        /// A blank Name applies no filtering; FilterObject can replace this instance.
        /// </summary>
        mxHardwarePlugin m_filter = new mxHardwarePlugin();
        List<mxFilterPropertyHelp> m_filter_help = new List<mxFilterPropertyHelp>
        {
            new mxFilterPropertyHelp
            {
                // PropertyName matches mxHardwarePlugin.Name, the only field the filter checks.
                PropertyName="Name",
                HelpAndSuggestions="This is typically the hardware platform that a plugin supports. Any data sources not matching the filter will be removed during the query. If null, no name-based filtering occurs."
            }
        };

        #endregion

        #region Constructor

        public qsrcHardwarePlugins(IHardwareEngine hardwareEngine)
        {
            _hardwareEngine = hardwareEngine;
        }

        #endregion

        #region Methods

        private List<mxHardwarePlugin> _query(CommandOutput co)
        {
            // The projection is lazy and rereads SupportedPlatforms each call; each key becomes
            // the Name and each value the Guid.
            var query_results = _hardwareEngine.SupportedPlatforms
                                .Select(p => new mxHardwarePlugin(p.Key,p.Value));

            // Strings used for debug reporting later on.
            var filtersApplied = string.Empty;

            // filter by name
            if (!string.IsNullOrWhiteSpace(m_filter.Name))
            {
                filtersApplied += $"name = {m_filter.Name} ";
                // The filtered sequence is built as a list here, and the final ToList below copies
                // it again.
                query_results = query_results
                                    .Where(entry => NDICmdUtils.MatchPattern(entry.Name, m_filter.Name))
                                    .ToList();
            }

            // Returns a new list on every call, empty when the engine supports no platforms or
            // none match the filter.
            return query_results.ToList();
        }

        #endregion

        #region IGenericQuerySource Members

        DataOriginKind
        IGenericQuerySource.DataOrigin
        {
            get
            {
                return DataOriginKind._Static;
            }
        }

        string
        IGenericQuerySource.HelpAboutDataResults
        {
            get
            {
                return "This query finds the set of NDI-compatible hardware plugins that are available.";
            }
        }

        System.Collections.Generic.IReadOnlyList<string>
        IGenericQuerySource.OtherQuerySourcesReliedUpon
        {
            get
            {
                // No other query has to run before this one.
                return QTSHelper.EmptyListOfStrings;
            }
        }

        string
        IGenericQuerySource.QueryName
        {
            get
            {
                return kName;
            }
        }

        Type
        IGenericQuerySource.ReturnElementType
        {
            get
            {
                return typeof(mxHardwarePlugin);
            }
        }


        IUserEditableFilter
        IGenericQuerySource.UserEditableFilter
        {
            get
            {
                return this;
            }
        }


        IList IGenericQuerySource.GenericQuery(CommandOutput co)
        {
            // Both the untyped and typed entry points run the same _query.
            return _query(co);
        }

        #endregion

        #region ITypedQuerySource<T> Members

        System.Collections.Generic.IReadOnlyList<mxHardwarePlugin> ITypedQuerySource<mxHardwarePlugin>.Query(CommandOutput co)
        {
            return this._query(co);
        }

        #endregion

        #region IUserEditableFilter Explicit Members

        System.Collections.Generic.IReadOnlyList<mxFilterPropertyHelp>
        IUserEditableFilter.FilterPropertyHelp
        {
            get
            {
                return m_filter_help;
            }
        }

        object
        IUserEditableFilter.FilterObject
        {
            get
            {
                return m_filter;
            }
            set
            {
                // Any value that isn't an mxHardwarePlugin throws InvalidCastException here.
                m_filter = (mxHardwarePlugin)value;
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

        #endregion
    }
}
