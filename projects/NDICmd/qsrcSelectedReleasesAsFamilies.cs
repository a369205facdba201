/*
 * Query source that turns the releases returned by the "Selected:Releases" query into one mxFamily
 * per distinct Family. It takes no user filter, and when nothing is selected it prints a notice
 * and returns an empty list.
 */
using Cyletec.DevInterface.CommandlineParser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp {
    /// <summary>
    /// Query that reads the currently selected Releases and returns the distinct Families they belong to.
    /// </summary>
    internal sealed class qsrcSelectedReleasesAsFamilies : ITypedQuerySource<mxFamily>, IGenericQuerySource {

        #region interface IGenericQuerySource
        IList IGenericQuerySource.GenericQuery(CommandOutput co) { return _query(co); }
        #endregion

        #region interface ITypedQuerySource
        System.Collections.Generic.IReadOnlyList<mxFamily> ITypedQuerySource<mxFamily>.Query(CommandOutput co) { return _query(co); }
        #endregion IGenericQuerySource

        #region private
        public qsrcSelectedReleasesAsFamilies(QueryHolder queryHolder) {
            _queryHolder = queryHolder;
        }

        private List<mxFamily> _query(CommandOutput co) {
            // The cast requires that query to implement ITypedQuerySource<mxRelease>; otherwise it
            // throws InvalidCastException.
            var sel_r = ((ITypedQuerySource<mxRelease>)_queryHolder.GetQueryByName("Selected:Releases")).Query(co);
            // if selector target is empty, then return an oops
            if (!sel_r.Any()) {
                co.PrintedResults.Add(string.Format("No Releases are currently selected in {0}.", "Selected:Releases"));
                return new List<mxFamily>();
            }
            // Each selected release needs Upconverted set. Distinct works on the Mugen family
            // objects, so several releases from one family yield one mxFamily when their family
            // objects compare equal.
            return sel_r.Select(r => r.Upconverted.Family).Distinct().Select(f => new mxFamily(f)).ToList();

        }

        private const string kName = "FamiliesOfSelectedReleases";
        private readonly QueryHolder _queryHolder;

        DataOriginKind IGenericQuerySource.DataOrigin { get { return DataOriginKind.Command; } }
        string IGenericQuerySource.HelpAboutDataResults { get { return "This query shows the Family information of the selected Releases"; } }
        /// <summary>
        /// Declares the dependency on "Selected:Releases", matching the lookup in _query.
        /// </summary>
        IReadOnlyList<string> IGenericQuerySource.OtherQuerySourcesReliedUpon { get { return new List<string>() { "Selected:Releases" }; } }
        string IGenericQuerySource.QueryName { get { return kName; } }
        Type IGenericQuerySource.ReturnElementType { get { return typeof(mxFamily); } }
        /// <summary>
        /// Null: this source has no user-editable filter.
        /// </summary>
        IUserEditableFilter IGenericQuerySource.UserEditableFilter { get { return null; } }
        #endregion private
    }

}
