/*
 * Lists every family in the installer engine's active context together with its releases, as the
 * named query SW:All:Releases. It offers no user-editable filter, so each call returns one entry
 * per family, and both query interfaces share the single private _query.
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
    internal sealed class qsrcAllReleases : ITypedQuerySource<mxFamilyWithReleases>, IGenericQuerySource
    {
        private const string kName = "SW:All:Releases";
        private readonly IApplication _app;
        public qsrcAllReleases(IApplication app)
        {
            _app = app;
        }

        private List<mxFamilyWithReleases> _query(CommandOutput co)
        {
            // A new installer engine is created on each call, and _app.Recorder is passed into
            // every mxFamilyWithReleases together with its family.
            return _app.CreateInstallerEngine().ActiveContext.Families.Select(f => new mxFamilyWithReleases(_app.Recorder, f)).ToList();
        }

        #region IGenericQuerySource

        DataOriginKind IGenericQuerySource.DataOrigin => DataOriginKind.Database;

        string IGenericQuerySource.HelpAboutDataResults =>
            "This query finds the set of all Families (and their Releases) as advertised by the Manifest.";

        IReadOnlyList<string> IGenericQuerySource.OtherQuerySourcesReliedUpon => QTSHelper.EmptyListOfStrings;

        string IGenericQuerySource.QueryName => kName;

        Type IGenericQuerySource.ReturnElementType => typeof(mxFamilyWithReleases);

        /// <summary>
        /// Null tells callers that this query has no filter for the user to edit.
        /// </summary>
        IUserEditableFilter IGenericQuerySource.UserEditableFilter => null;

        IList IGenericQuerySource.GenericQuery(CommandOutput co) =>
            _query(co);

        #endregion

        #region ITypedQuerySource

        IReadOnlyList<mxFamilyWithReleases> ITypedQuerySource<mxFamilyWithReleases>.Query(CommandOutput co) =>
            _query(co);
        #endregion
    }
}
