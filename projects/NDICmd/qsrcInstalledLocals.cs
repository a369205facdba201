/*
 * Gathers the non-global installed releases from every environment the recorder knows about, using
 * one installer engine created per call. For each recorded environment it looks up the engine's
 * copy by Id and makes it the engine's current environment. It then collects that environment's
 * non-null, non-global InstalledReleases. The combined list is de-duplicated and wrapped as
 * mxRelease with the injected recorder, and there is no user-editable filter.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal sealed class qsrcInstalledLocals : ITypedQuerySource<mxRelease>, IGenericQuerySource
    {
        private const string kName = "SW:Installed:All:Locals";
        private readonly IApplication _app;
        private readonly IRecorder _recorder;
        public qsrcInstalledLocals(IApplication app, IRecorder recorder)
        {
            _app = app;
            _recorder = recorder;
        }

        private List<mxRelease> _query(CommandOutput co)
        {
            var engine = _app.CreateInstallerEngine();
            var ctx = engine.ActiveContext;

            // We need to collect the local software from each env.
            var environments = _recorder.Environments;
            var localReleases = new List<IRelease>();
            foreach (var r in environments)
            {
                var envId = r.Id;
                var env = engine.ActiveContext.Environments[envId];
                // ThrowIfFailure means an environment that cannot be set stops the whole query
                // with an exception instead of being skipped.
                engine.SetEnvironment(env).ThrowIfFailure();
                // ToList takes a snapshot of the matches while this environment is current, before
                // the loop moves on to the next one.
                localReleases.AddRange(env.InstalledReleases.Where(r1 => r1 != null && !r1.IsGlobal).ToList());
            }
            // Distinct uses the releases' own equality. A release reported by two environments
            // appears once only if its type treats those two instances as equal.
            return localReleases.Distinct().Select(r => new mxRelease(_recorder, r)).ToList();
        }

        DataOriginKind IGenericQuerySource.DataOrigin => DataOriginKind.Database;

        string IGenericQuerySource.HelpAboutDataResults =>
            "This query finds the set of all 'Local' (per-environment) software that is installed via NDI.";

        IReadOnlyList<string> IGenericQuerySource.OtherQuerySourcesReliedUpon => QTSHelper.EmptyListOfStrings;

        string IGenericQuerySource.QueryName => kName;

        Type IGenericQuerySource.ReturnElementType => typeof(mxRelease);

        IUserEditableFilter IGenericQuerySource.UserEditableFilter => null;

        IList IGenericQuerySource.GenericQuery(CommandOutput co) => _query(co);

        IReadOnlyList<mxRelease> ITypedQuerySource<mxRelease>.Query(CommandOutput co) => _query(co);
    }
}
