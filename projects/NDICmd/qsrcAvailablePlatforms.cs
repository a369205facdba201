/*
 * Lists the platform names in the installer engine's active context as mxNamedThing results,
 * leaving out recorder-only platforms, with an optional name filter. The object is its own
 * user-editable filter: FilterObject replaces m_filter, which _query reads on the next call.
 * _query and QueryName are virtual, so a derived query can change the data source while keeping
 * the filter and the interface wiring. Both query interfaces call the same _query.
 */
using Cyletec.DevInterface.CommandlineParser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyletec.Mugen;
using Cyletec.NDI.Common;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal class qsrcAvailablePlatforms : ITypedQuerySource<mxNamedThing>, IGenericQuerySource, IUserEditableFilter
    {
        private const string kName = "SW:All:Platforms";
        private readonly IApplication _app;
        /// <summary>
        /// This field is protected so a derived query can apply the same name filter inside its own
        /// _query.
        /// </summary>
        protected mxNamedThing m_filter = new mxNamedThing();
        private readonly List<mxFilterPropertyHelp> m_filter_help = new List<mxFilterPropertyHelp>
            {
                new mxFilterPropertyHelp
                {
                    PropertyName = "Name",
                    HelpAndSuggestions = "Any option not matching the name will be removed during the query. If null, no name-based filtering occurs."
                }
            };

        public qsrcAvailablePlatforms(IApplication app)
        {
            _app = app;
        }
        
        /// <summary>
        /// The two empty cases are reported in different places. If no platform can be selected at
        /// all, "No platforms are available." goes to co.PrintedResults. If platforms exist but
        /// none matches the name filter, the etahNoResults report goes to co.Reports.
        /// </summary>
        protected virtual List<mxNamedThing> _query(CommandOutput co)
        {
            // This sequence is lazy: Count enumerates it once and ToList enumerates it again,
            // building fresh mxNamedThing objects each time.
            var list = _app.CreateInstallerEngine().ActiveContext.Platforms.Where(p => !p.RecorderOnly)
                .Select(p => new mxNamedThing { Name = p.Name });
            if (list.Count() == 0)
            {
                co.PrintedResults.Add("No platforms are available.");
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

        #region IGenericQuerySource

        DataOriginKind IGenericQuerySource.DataOrigin => DataOriginKind.Database;

        string IGenericQuerySource.HelpAboutDataResults =>
            "This query finds the set of platforms that may be selected from the software in the Manifest.";

        IReadOnlyList<string> IGenericQuerySource.OtherQuerySourcesReliedUpon => QTSHelper.EmptyListOfStrings;

        /// <summary>
        /// It is public and virtual, unlike the other members, so a subclass can report a different
        /// name. This public property also implicitly implements IGenericQuerySource.QueryName.
        /// </summary>
        public virtual string QueryName => kName;

        Type IGenericQuerySource.ReturnElementType => typeof(mxNamedThing);

        IUserEditableFilter IGenericQuerySource.UserEditableFilter => this;

        IList IGenericQuerySource.GenericQuery(CommandOutput co) =>
            _query(co);

        #endregion

        #region ITypedQuerySource

        IReadOnlyList<mxNamedThing> ITypedQuerySource<mxNamedThing>.Query(CommandOutput co) =>
            _query(co);
        #endregion

        #region IUserEditableFilter

        IReadOnlyList<mxFilterPropertyHelp> IUserEditableFilter.FilterPropertyHelp => m_filter_help;

        object IUserEditableFilter.FilterObject { get => m_filter;
            set {
                m_filter = (mxNamedThing)value;
            }
        }

        IGenericQuerySource IUserEditableFilter.Owner => this;
        #endregion
    }
}
