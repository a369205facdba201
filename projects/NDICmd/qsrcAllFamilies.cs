/*
 * Both query entry points lead into one private _query. The same object is returned as its own
 * user-editable filter, so a filter assigned through FilterObject changes what the next Query or
 * GenericQuery call returns.
 */
using Cyletec.DevInterface.CommandlineParser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Cyletec.Mugen;
using Cyletec.NDI.Common;
using Cyletec.NDI.Utilities;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Lists every family in the manifest. The filter object and its help text for FamilyName and
    /// IsGlobal are exposed to the user, and _query applies any non-null FamilyName or IsGlobal in
    /// m_filter to narrow the returned families.
    /// </summary>
    internal sealed class qsrcAllFamilies : ITypedQuerySource<mxFamily>, IGenericQuerySource, IUserEditableFilter
    {
        private const string kName = "SW:All:Families";
        private readonly IApplication _app;
        /// <summary>
        /// The FilterObject setter replaces this whole object and can also set it to null, which is
        /// why _query checks for null before reading either property.
        /// </summary>
        private mxFamily m_filter = new mxFamily();
        private readonly List<mxFilterPropertyHelp> m_filter_help = new List<mxFilterPropertyHelp>
            {
                new mxFilterPropertyHelp
                {
                    PropertyName = "FamilyName",
                    HelpAndSuggestions = "Any option not matching the name will be removed during the query. If null, no name-based filtering occurs."
                },
                new mxFilterPropertyHelp
                {
                    PropertyName = "IsGlobal",
                    HelpAndSuggestions = "If non-null, filters out families that do not meet the criteria."
                }
            };

        public qsrcAllFamilies(IApplication app)
        {
            _app = app;
        }

        /// <summary>
        /// Builds a fresh installer engine on each call and returns one mxFamily per family that passes the filter.
        /// </summary>
        private List<mxFamily> _query(CommandOutput co)
        {
            var families = _app.CreateInstallerEngine().ActiveContext.Families.Select(f => new mxFamily(f)); 
            // The filter is copied to a local so the deferred Where closures keep using the filter
            // object that was current when this query began.
            var filter = m_filter;
            // The two tests combine as AND. With both FamilyName and IsGlobal set, a family
            // survives only if its name matches the pattern and its IsGlobal equals the filter's
            // value. A null in either property skips that test.
            if (filter != null && filter.FamilyName != null)
                families = families.Where(f => NDICmdUtils.MatchPattern(f.FamilyName, filter.FamilyName));
            if (filter != null && filter.IsGlobal != null)
                families = families.Where(f => f.IsGlobal == filter.IsGlobal);
            // ToList forces enumeration here, so the engine's family list is read and filtered
            // once per call.
            return families.ToList();

        }

        #region IGenericQuerySource

        DataOriginKind IGenericQuerySource.DataOrigin => DataOriginKind.Database;

        string IGenericQuerySource.HelpAboutDataResults =>
            "This query finds the set of all Families advertised by the Manifest.";

        IReadOnlyList<string> IGenericQuerySource.OtherQuerySourcesReliedUpon => QTSHelper.EmptyListOfStrings;

        string IGenericQuerySource.QueryName => kName;

        Type IGenericQuerySource.ReturnElementType => typeof(mxFamily);

        IUserEditableFilter IGenericQuerySource.UserEditableFilter => this;

        IList IGenericQuerySource.GenericQuery(CommandOutput co) =>
            _query(co);

        #endregion

        #region ITypedQuerySource

        IReadOnlyList<mxFamily> ITypedQuerySource<mxFamily>.Query(CommandOutput co) =>
            _query(co);
        #endregion

        #region IUserEditableFilter

        IReadOnlyList<mxFilterPropertyHelp> IUserEditableFilter.FilterPropertyHelp => m_filter_help;

        /// <summary>
        /// The cast has no type check, so a value that is not an mxFamily throws
        /// InvalidCastException. A null is accepted, and _query then applies no filtering.
        /// </summary>
        object IUserEditableFilter.FilterObject { get => m_filter;
            set {
                m_filter = (mxFamily)value;
            }
        }

        IGenericQuerySource IUserEditableFilter.Owner => this;
        #endregion
    }
}
