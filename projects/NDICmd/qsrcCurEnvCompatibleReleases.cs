/*
 * Query source listing the Manifest releases that are compatible with every core release of the
 * environment selected in global state. It reads the core releases through the
 * "SW:CurEnv:CoreReleases" query and points a new installer engine at that environment. It then
 * keeps each release whose compatible releases cover them all, wraps survivors as mxRelease, and
 * narrows them by the user-edited m_filter. The filter persists between queries and is replaced
 * through IUserEditableFilter.FilterObject.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using Cyletec.NDI.Common.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp {

    /// <summary>
    /// Finds the Releases in the Manifest that are compatible with the core Releases of the current environment.
    /// </summary>
    /// <remarks>
    /// A Release is kept when its compatible Releases include every core Release of the current environment.
    /// Does not filter on TargetCollection.
    /// </remarks>
    internal sealed class qsrcCurEnvCompatibleReleases : ITypedQuerySource<mxRelease>, IGenericQuerySource, IUserEditableFilter {
      
        #region interface IGenericQuerySource
        IList IGenericQuerySource.GenericQuery(CommandOutput co) { return _query(co); }
        #endregion

        #region interface ITypedQuerySource
        IReadOnlyList<mxRelease> ITypedQuerySource<mxRelease>.Query(CommandOutput co) { return _query(co); }
        #endregion IGenericQuerySource

        #region interface IUserEditableFilter
        IReadOnlyList<mxFilterPropertyHelp> IUserEditableFilter.FilterPropertyHelp { get { return m_filter_help; } }
        /// <summary>
        /// The setter casts, so assigning anything other than an mxRelease throws
        /// InvalidCastException.
        /// </summary>
        object IUserEditableFilter.FilterObject { get { return m_filter; } set { m_filter = (mxRelease)value; } }
        IGenericQuerySource IUserEditableFilter.Owner { get { return this; } }
        #endregion interface IUserEditableFilter

        #region private
        public qsrcCurEnvCompatibleReleases(IApplication app, IRecorder recorder, IGlobalAppState gs, QueryHolder queryHolder) {
            _app = app;
            _gs = gs;
            _recorder = recorder;
            // A blank mxRelease has all strings and flags null, so the first query applies no user
            // filtering.
            m_filter = new mxRelease(recorder);
            _queryHolder = queryHolder;
        }

        private List<mxRelease> _query(CommandOutput co) {
            // With no recorded environment in global state, the result is empty and no report is
            // added.
            var envInfo = GSUtil.GetRecordedIEnvironmentInfoFromGS(_gs, co, _recorder, false);
            if (envInfo == null) return new List<mxRelease>();
            var ie = _app.CreateInstallerEngine();
            // The engine's context must be switched to this environment before its Releases are
            // read below.
            ie.SetEnvironment(ie.ActiveContext.Environments[envInfo.Id]);
            var c = ie.ActiveContext;
            // The cast requires the core-release query to return exactly a List<mxRelease>. The
            // comparison below uses the wrapped Mugen release objects.
            var core_sdks = ((List<mxRelease>)_queryHolder.GetQueryByName("SW:CurEnv:CoreReleases").GenericQuery(co)).Select(m => m.Upconverted);
            var num_cores = core_sdks.Count();
            var all_releases = c.Releases;
            var candidates = new List<Mugen.IRelease>();
            foreach (Mugen.IRelease release in all_releases) {
                var compats = release.GetCompatibleReleases();
                if (!compats.Any()) continue;
                // A release is kept when the number of its compatible releases found among the
                // cores equals the core count. For example, with cores {A,B}, compats {A,B,C}
                // gives 2 and is kept, while {A,C} gives 1 and is dropped. With no cores, any
                // release with at least one compatible release passes.
                if (compats.Where(cr => core_sdks.Contains(cr)).Count() == num_cores) candidates.Add(release);
            }
            // mx stays deferred, so each Any() check and the final ToList rerun the whole chain
            // and build new mxRelease objects.
            IEnumerable<mxRelease> mx = candidates.Select(r => new mxRelease(_recorder, r));
            // IF-CHAIN
            {
                // Collects the criteria applied so far, so a no-results report names all of them.
                string tracking = string.Empty;
                if (!string.IsNullOrWhiteSpace(m_filter.Name)) {
                    tracking += $"Name = {m_filter.Name} ";
                    mx = mx.Where(entry => NDICmdUtils.MatchPattern(entry.Name, m_filter.Name));
                    if (!mx.Any())
                    {
                        co.Reports.Add(QTSHelper.etahNoResults(tracking));
                        return mx.ToList();
                    }
                }
                if (!string.IsNullOrWhiteSpace(m_filter.Version)) {
                    tracking += $"Version = {m_filter.Version} ";
                    mx = mx.Where(entry => NDICmdUtils.MatchPattern(entry.Version, m_filter.Version));
                    if (!mx.Any())
                    {
                        co.Reports.Add(QTSHelper.etahNoResults(tracking));
                        return mx.ToList();
                    }
                }
                if (!string.IsNullOrWhiteSpace(m_filter.FamilyName)) {
                    tracking += $"FamilyName = {m_filter.FamilyName} ";
                    mx = mx.Where(entry => NDICmdUtils.MatchPattern(entry.FamilyName, m_filter.FamilyName));
                    if (!mx.Any())
                    {
                        co.Reports.Add(QTSHelper.etahNoResults(tracking));
                        return mx.ToList();
                    }
                }
                // Unlike the string filters, an empty result from either flag filter returns
                // quietly without adding a report.
                if (m_filter.IsCoreRelease.HasValue) {
                    tracking += $"IsCoreRelease = {m_filter.IsCoreRelease.Value} ";
                    mx = mx.Where(r => r.IsCoreRelease == m_filter.IsCoreRelease);
                }
                if (m_filter.IsGlobal.HasValue) {
                    tracking += $"IsGlobal = {m_filter.IsGlobal.Value} ";
                    mx = mx.Where(r => r.IsGlobal == m_filter.IsGlobal);
                }
                return mx.ToList();
           }
        }

        private const string kName = "SW:CurEnv:Compat:Releases";
        private readonly IApplication _app;
        private mxRelease m_filter;
        private readonly IRecorder _recorder;
        private readonly IGlobalAppState _gs;
        private readonly QueryHolder _queryHolder;

        DataOriginKind IGenericQuerySource.DataOrigin { get { return DataOriginKind.Command; } }
        string IGenericQuerySource.HelpAboutDataResults { get { return "This query finds the set of all Releases advertised by the Manifest which are compatible with currently selected environment."; } }
        IReadOnlyList<string> IGenericQuerySource.OtherQuerySourcesReliedUpon { get { return QTSHelper.EmptyListOfStrings; } }
        string IGenericQuerySource.QueryName
        {
            get { return kName; }
        }
        Type IGenericQuerySource.ReturnElementType { get { return typeof(mxRelease); } }

        IUserEditableFilter IGenericQuerySource.UserEditableFilter { get { return this; } }

        private List<mxFilterPropertyHelp> m_filter_help = new List<mxFilterPropertyHelp>() {
            new mxFilterPropertyHelp() { PropertyName = "Name",          HelpAndSuggestions = "Any Release not matching to the name will be removed during the query. If null, no name-based filtering occurs.", },
            new mxFilterPropertyHelp() { PropertyName = "Version",       HelpAndSuggestions = "Any Release not matching to the versoin will be removed during the query. If null, no version-based filtering occurs.", },
            new mxFilterPropertyHelp() { PropertyName = "FamilyName",    HelpAndSuggestions = "Any Release whose FamilyName does not match to the value will be removed during the query. If null, no FamilyName-based filtering occurs.", },
            new mxFilterPropertyHelp() { PropertyName = "IsGlobal",      HelpAndSuggestions = "If non-null, filters out Releases that do not meet the criteria.", },
        };
        #endregion private
    }

}
