/*
 * Reuses the platforms query's name filter, filter help and interface wiring. It overrides _query
 * and QueryName so the results come from the active context's bundles instead of its platforms.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal class qsrcAvailableBundles : qsrcAvailablePlatforms
    {
        private readonly IApplication _app;
        public qsrcAvailableBundles(IApplication app):base(app)
        {
            _app = app;
        }
        /// <summary>
        /// Unlike the base query, no RecorderOnly exclusion applies here. An empty bundle list
        /// prints a message and returns before any name filtering. A name filter that leaves
        /// nothing adds a no-results report to co.Reports instead.
        /// </summary>
        protected override List<mxNamedThing> _query(CommandOutput co)
        {
            var list = _app.CreateInstallerEngine().ActiveContext.Bundles.Select(p => new mxNamedThing { Name = p.Name });
            if (list.Count() == 0)
            {
                co.PrintedResults.Add("No bundles are available.");
                return new List<mxNamedThing>();
            }

            var filter = string.Empty;
            if (!string.IsNullOrWhiteSpace(m_filter.Name))
            {
                filter += $"Name = {m_filter.Name} ";
                list = list.Where(entry => NDICmdUtils.MatchPattern(entry.Name, m_filter.Name));
                if (!list.Any())
                {
                    co.Reports.Add(QTSHelper.etahNoResults(filter));
                    return list.ToList();
                }
            }

            return list.ToList();
        } 

        public override string QueryName => "SW:All:Bundles";
    }
}
