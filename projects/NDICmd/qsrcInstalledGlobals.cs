/*
 * Lists the installed releases marked IsGlobal as the query SW:Installed:All:Globals. It reads
 * them from the application's RecorderOnly data context rather than from a new installer engine.
 * It has no user-editable filter, and both query interfaces call the same _query.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using Cyletec.NDI.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal sealed class qsrcInstalledGlobals : ITypedQuerySource<mxRelease>, IGenericQuerySource
    {
        private const string kName = "SW:Installed:All:Globals";
        private readonly IApplication _app;
        public qsrcInstalledGlobals(IApplication app)
        {
            _app = app;
        }

        private List<mxRelease> _query(CommandOutput co)
        {
            // Unlike the locals query, which visits each recorded environment, this reads a single
            // data context once and wraps each global release with _app.Recorder.
            return _app.GetDataContext(xDataSource.RecorderOnly).Releases.Where(r => r.IsGlobal).
                Select(r => new mxRelease(_app.Recorder, r)).ToList();
        }

        DataOriginKind IGenericQuerySource.DataOrigin => DataOriginKind.Database;

        string IGenericQuerySource.HelpAboutDataResults =>
            "This query finds the set of all 'Global' (machine-wide) software that is installed via NDI.";

        IReadOnlyList<string> IGenericQuerySource.OtherQuerySourcesReliedUpon => QTSHelper.EmptyListOfStrings;

        string IGenericQuerySource.QueryName => kName;

        Type IGenericQuerySource.ReturnElementType => typeof(mxRelease);

        IUserEditableFilter IGenericQuerySource.UserEditableFilter => null;

        IList IGenericQuerySource.GenericQuery(CommandOutput co) =>
            _query(co);

        IReadOnlyList<mxRelease> ITypedQuerySource<mxRelease>.Query(CommandOutput co) =>
            _query(co);
    }
}
