/*
 * Returns the core releases (Sdks) of the environment recorded in global app state. That
 * environment is looked up by Id in a newly created installer engine's active context. If GSUtil
 * yields no environment, the result is an empty list. There is no user-editable filter, and both
 * query interfaces share _query.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal sealed class qsrcCurEnvCoreReleases : ITypedQuerySource<mxRelease>, IGenericQuerySource
    {
        /// <summary>
        /// The constant is internal rather than private, so other code in the assembly can refer to
        /// this query by its name.
        /// </summary>
        internal const string kName = "SW:CurEnv:CoreReleases";
        private readonly IApplication _app;
        private readonly IGlobalAppState _gs;
        private readonly IRecorder _recorder;

        public qsrcCurEnvCoreReleases(IApplication app, IGlobalAppState gs, IRecorder recorder)
        {
            _app = app;
            _gs = gs;
            _recorder = recorder;
        }

        private List<mxRelease> _query(CommandOutput co)
        {
            var engine = _app.CreateInstallerEngine();
            var ctx = engine.ActiveContext;

            // co is passed to GSUtil along with the state and recorder. When GSUtil returns null,
            // the query ends with an empty list rather than an exception.
            var env = GSUtil.GetRecordedIEnvironmentInfoFromGS(_gs, co, _recorder, false);
            if (env == null)
                return new List<mxRelease>();

            var envId = env.Id;
            // Only the Id is taken from the recorded environment. The Sdks come from the engine's
            // copy of that environment, and each one is wrapped with the injected recorder.
            return engine.ActiveContext.Environments[envId].Sdks.Select(r => new mxRelease(_recorder, r)).ToList();
        }

        DataOriginKind IGenericQuerySource.DataOrigin => DataOriginKind.Database;

        string IGenericQuerySource.HelpAboutDataResults =>
            "This query finds the set of Core Releases present in the current environment";

        IReadOnlyList<string> IGenericQuerySource.OtherQuerySourcesReliedUpon => QTSHelper.EmptyListOfStrings;

        string IGenericQuerySource.QueryName => kName;

        Type IGenericQuerySource.ReturnElementType => typeof(mxRelease);

        IUserEditableFilter IGenericQuerySource.UserEditableFilter => null;

        IList IGenericQuerySource.GenericQuery(CommandOutput co) => _query(co);

        IReadOnlyList<mxRelease> ITypedQuerySource<mxRelease>.Query(CommandOutput co) => _query(co);
    }
}
