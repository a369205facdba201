/*
 * Provides the shared plumbing for queries that return mxOption results. A derived class supplies
 * the query name, the help text and its own _query, and usually ends by passing raw IOption values
 * to _finish_query. The one mxOption in m_filter also serves as the user-editable filter, so
 * whatever the filter editor assigns through FilterObject is what _finish_query reads on the next
 * run. The generic and typed query entry points both forward to _query, so they give the same
 * result for the same state.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using Cyletec.NDI.Common;
using Cyletec.NDI.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal abstract class AbstractOptionsQuery : ITypedQuerySource<mxOption>, IGenericQuerySource, IUserEditableFilter
    {
        /// <summary>
        /// The FilterObject setter replaces this whole object. _finish_query reads it when a query
        /// runs, so a filter assigned between runs takes effect on the next one.
        /// </summary>
        protected mxOption m_filter = new mxOption();
        private readonly List<mxFilterPropertyHelp> m_filter_help = new List<mxFilterPropertyHelp>
            {
                new mxFilterPropertyHelp
                {
                    PropertyName = "Name",
                    HelpAndSuggestions = "Any options not matching the name will be removed during the query. If null, no name-based filtering occurs."
                }
            };

        protected abstract string kName { get; }

        protected abstract string WhatIsSearched { get; }

        protected abstract List<mxOption> _query(CommandOutput co);

        protected virtual IReadOnlyList<string> WhatIsReliedOn => QTSHelper.EmptyListOfStrings;

        /// <summary>
        /// Wraps each IOption in an mxOption. When the filter name has non-whitespace text, it
        /// keeps only the entries whose Name matches that text through NDICmdUtils.MatchPattern.
        /// For example, a filter name of "Foo" that matches nothing adds a no-results report for
        /// "Name = Foo " to co.Reports and returns an empty list.
        /// </summary>
        protected List<mxOption> _finish_query(CommandOutput co, IEnumerable<IOption> initial_options)
        {
            IEnumerable<mxOption> list = initial_options.Select(o => new mxOption(o));

            string filter = string.Empty;
            if (!string.IsNullOrWhiteSpace(m_filter.Name) && !string.IsNullOrWhiteSpace(m_filter.Name))
            {
                filter += $"Name = {m_filter.Name} ";
                // The Where is deferred, so the closure reads m_filter.Name only when Any and
                // ToList enumerate the sequence.
                list = list.Where(entry => NDICmdUtils.MatchPattern(entry.Name, m_filter.Name));
                if (!list.Any())
                {
                    co.Reports.Add(QTSHelper.etahNoResults(filter));
                    return list.ToList();
                }
            }

            return list.ToList();
        }

        #region IGenericQuerySource

        DataOriginKind IGenericQuerySource.DataOrigin => DataOriginKind.Database;

        string IGenericQuerySource.HelpAboutDataResults => WhatIsSearched;

        IReadOnlyList<string> IGenericQuerySource.OtherQuerySourcesReliedUpon => WhatIsReliedOn;

        string IGenericQuerySource.QueryName => kName;

        Type IGenericQuerySource.ReturnElementType => typeof(mxOption);

        IUserEditableFilter IGenericQuerySource.UserEditableFilter => this;

        IList IGenericQuerySource.GenericQuery(CommandOutput co) =>
            _query(co);

        #endregion

        #region ITypedQuerySource

        IReadOnlyList<mxOption> ITypedQuerySource<mxOption>.Query(CommandOutput co) =>
            _query(co);
        #endregion

        #region IUserEditableFilter

        IReadOnlyList<mxFilterPropertyHelp> IUserEditableFilter.FilterPropertyHelp => m_filter_help;

        /// <summary>
        /// The cast has no type check, so assigning a value that is not an mxOption throws
        /// InvalidCastException.
        /// </summary>
        object IUserEditableFilter.FilterObject { get => m_filter;
            set {
                m_filter = (mxOption)value;
            }
        }

        IGenericQuerySource IUserEditableFilter.Owner => this;
        #endregion
    }
}
