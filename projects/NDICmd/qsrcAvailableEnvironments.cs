/*
 * Lists the environments recorded by the IRecorder as mxEnvironment items, oldest UseDate first,
 * narrowed by a user-editable mxEnvironment filter. The filter is the instance's own state:
 * callers set it through IUserEditableFilter.FilterObject, then call Query or GenericQuery, and
 * both run _query. Root and Name filters stop early with a no-results report. Family and SDK
 * filters are stacked on as further conditions and never add that report.
 */
using System.Collections.Generic;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal sealed class qsrcAvailableEnvironments
        : ITypedQuerySource<mxEnvironment>
        , IGenericQuerySource
        , IUserEditableFilter
    {
        private const string kName = "Environments";
        private readonly IRecorder _recorder;
        /// <summary>
        /// A default filter; _query applies only the parts of it that are set.
        /// </summary>
        private mxEnvironment m_filter = new mxEnvironment();
        private List<mxFilterPropertyHelp> m_filter_help = new List<mxFilterPropertyHelp>
        {
            new mxFilterPropertyHelp
            {
                PropertyName = "Name",
                HelpAndSuggestions = "Any environments not matching the name will be " +
                    "removed during the query. If null, no name-based filtering occurs."
            },
            new mxFilterPropertyHelp
            {
                PropertyName = "Root",
                HelpAndSuggestions = "Any environments not matching the root will be " +
                    "removed during the query. If null, no root-based filtering occurs."
            },
            new mxFilterPropertyHelp
            {
                PropertyName = "SDKs",
                HelpAndSuggestions = "If the set is empty, no SDK name matching occurs. Otherwise, " +
                    "any Environment containing an SDK that matches the pattern specified will be " +
                    "returned."
            },
        };

        public qsrcAvailableEnvironments( IRecorder recorder )
        {
            _recorder = recorder;
        }

        /// <summary>
        /// Builds a lazy pipeline over the recorder's environments, so each Any check and the final
        /// ToList re-run the ordering and every filter added so far.
        /// </summary>
        private List<mxEnvironment> _query( CommandOutput co )
        {
            IEnumerable<mxEnvironment> to_return;
#pragma warning disable 612
            IMugenSet<IEnvironmentInfo, System.Guid> where = _recorder.Environments;
#pragma warning restore 612

            // With no environments at all, a plain message goes to PrintedResults rather than a
            // no-results report, and an empty list is returned.
            if( !where.Any() )
            {
                co.PrintedResults.Add( "No environments are available." );
                return new List<mxEnvironment>();
            }

            // Sorting by UseDate ascending happens before any filter, so the output keeps that
            // order.
            to_return = where.OrderBy( e => e.UseDate ).Select( ee => new mxEnvironment( ee ) );
            string queried_state = string.Empty;

            // Root is matched first, then Name. queried_state accumulates e.g. "Root = R Name = N
            // ", so a no-results report names every filter applied up to the point where the list
            // became empty.
            if( !string.IsNullOrWhiteSpace( m_filter.Root ) )
            {
                queried_state += string.Format( "Root = {0} ", m_filter.Root );
                to_return = to_return.Where( entry => NDICmdUtils.MatchPattern( entry.Root, m_filter.Root ) );
                if( !to_return.Any() )
                {
                    co.Reports.Add( QTSHelper.etahNoResults( queried_state ) );
                    return to_return.ToList();
                }
            }

            if( !string.IsNullOrWhiteSpace( m_filter.Name ) )
            {
                queried_state += string.Format( "Name = {0} ", m_filter.Name );
                to_return = to_return.Where( entry => NDICmdUtils.MatchPattern( entry.Name, m_filter.Name ) );
                if( !to_return.Any() )
                {
                    co.Reports.Add( QTSHelper.etahNoResults( queried_state ) );
                    return to_return.ToList();
                }
            }

            // Each filter family is combined with AND against the others. Within one family, an
            // environment passes if any of its families matches both the filter's name and its
            // version.
            if( m_filter.InstalledFamilies.Any() )
            {
                // Each foreach iteration gets its own famInfo variable, so every Where captures
                // its own family rather than the last one.
                foreach( mxEnvironment.FamilyInfo famInfo in m_filter.InstalledFamilies )
                {
                    queried_state += string.Format( "Family = {0} ", famInfo.FamilyName );
                    // Counting matches and testing any > 0 gives the same answer as Any; an
                    // environment with no installed families always fails this condition.
                    to_return = to_return.Where( entry =>
                    {
                        int any = 0;
                        foreach( mxEnvironment.FamilyInfo theirFam in entry.InstalledFamilies )
                        {
                            if( NDICmdUtils.MatchPattern( theirFam.FamilyName, famInfo.FamilyName )
                                && NDICmdUtils.MatchPattern( theirFam.InstalledVersion, famInfo.InstalledVersion ) )
                            {
                                ++any;
                            }
                        }
                        return any > 0;
                    } );
                }
            }

            // SDK filters follow the same rule: for every SDK pattern, an environment must have at
            // least one SDK that MatchPattern accepts. Example: with filter SDKs Alpha and Beta,
            // an environment whose SDKs match only Alpha is dropped by the Beta condition.
            if( m_filter.SDKs.Any() )
            {
                foreach( string one_sdk in m_filter.SDKs )
                {
                    queried_state += string.Format( "SDK = {0} ", one_sdk );
                    to_return = to_return.Where( entry =>
                    {
                        int any = 0;
                        foreach( string theirSDK in entry.SDKs )
                        {
                            if( NDICmdUtils.MatchPattern( theirSDK, one_sdk ) )
                            {
                                ++any;
                            }
                        }
                        return any > 0;
                    } );
                }
            }

            // Family and SDK filters add no no-results report, so an empty list can come back here
            // without one.
            return to_return.ToList();
        }

        DataOriginKind IGenericQuerySource.DataOrigin
            => DataOriginKind.engine_access;
        string IGenericQuerySource.HelpAboutDataResults
            => "This query finds the set of environments that have been created via the NDI tools.";

        IReadOnlyList<string> IGenericQuerySource.OtherQuerySourcesReliedUpon
            => QTSHelper.EmptyListOfStrings;

        string IGenericQuerySource.QueryName
        {
            get { return kName; }
        }

        System.Type IGenericQuerySource.ReturnElementType
            => typeof( mxEnvironment );

        IUserEditableFilter IGenericQuerySource.UserEditableFilter => this;

        System.Collections.IList IGenericQuerySource.GenericQuery( CommandOutput co )
        {
            return _query( co );
        }

        IReadOnlyList<mxEnvironment> ITypedQuerySource<mxEnvironment>.Query( CommandOutput co )
        {
            return _query( co );
        }

        IReadOnlyList<mxFilterPropertyHelp> IUserEditableFilter.FilterPropertyHelp => m_filter_help;

        object IUserEditableFilter.FilterObject
        {
            get { return m_filter; }
            // The setter casts to mxEnvironment, so assigning any other type throws
            // InvalidCastException.
            set { m_filter = (mxEnvironment)value; }
        }

        IGenericQuerySource IUserEditableFilter.Owner => this;
    }
}
