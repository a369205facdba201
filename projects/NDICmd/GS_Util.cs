/*
 * Helpers that tie the global app state's default environment selection, and the current
 * directory, to environments held by a recorder, plus two query sources for the Manifest commands.
 * GetRecordedIEnvironmentInfoFromGS checks the selector, then checks the combined root and name
 * directory on disk, then looks that path up in the recorder. At each failing step it adds a fatal
 * report to the CommandOutput. qsrcManifestSources lists the application context's location-to-URI
 * mapping and qsrcManifestLanguages lists every Locale value. Each exposes its own filter object
 * through IUserEditableFilter, which callers set before calling Query or GenericQuery; both of
 * those run one private _query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System.IO;

namespace Cyletec.DevInterface.CommandLineApp
{
    /// <summary>
    /// Extension methods over IGlobalAppState and IRecorder; none of them keeps state between
    /// calls.
    /// </summary>
    internal static class GSUtil
    {
        /// <summary>
        /// Describes a problem found with a login.
        /// </summary>
        [Flags]
        internal enum LoginIssue
        {
            /// <summary>
            /// Everything is okay. No issues found.
            /// </summary>
            None = 0,
            /// <summary>
            /// No server has been chosen for the connection.
            /// </summary>
            NoServerSelected = 1,
            /// <summary>
            /// The username was not provided.
            /// </summary>
            NoUsernameProvided = 2,
            /// <summary>
            /// The password was not provided.
            /// </summary>
            NoPasswordProvided = 4,
            /// <summary>
            /// No internet connection. Username/Password will not work.
            /// </summary>
            NoInternetConnection = 8,
            /// <summary>
            /// The provided username and password do not produce a valid login
            /// to the server.
            /// </summary>
            FailedToAuthenticate = 16,
        }

        /// <summary>
        /// Resolves the default environment in three steps: blank name or root, missing directory,
        /// and no recorded environment at that path. Each step returns null on failure.
        /// okay_if_it_doesnt_exist suppresses the report only for the last two steps; a blank name
        /// or root is always reported as fatal. Callers must treat null as failure and read
        /// rc.Reports for the reason.
        /// </summary>
        internal static IEnvironmentInfo GetRecordedIEnvironmentInfoFromGS( this IGlobalAppState gs, CommandOutput rc, IRecorder recorder, bool okay_if_it_doesnt_exist = false )
        {
            gsEnvironmentSelector explorer = gs.DefaultEnvironment;
            bool is_empty_name = string.IsNullOrWhiteSpace( explorer.Name );
            bool is_empty_root = string.IsNullOrWhiteSpace( explorer.RootDir );

            string bad_kil = Localization.Cmd2_GS_BadDefaultEnv_Error;
            string help    = Localization.Cmd2_GS_BadDefaultEnv_Help;

            // Both blank checks feed one report, so when name and root are both blank a single
            // error lists both problems.
            if( is_empty_root || is_empty_name )
            {
                ErrorTextAndHelp eh = new ErrorTextAndHelp( ProblemSeverity.FATAL_UNRECOVERABLE, bad_kil, help );

                if( is_empty_root )
                {
                    eh.AdditionalInfo.Add( Localization.Cmd2_GS_BadDefaultEnv_EmptyRoot );
                }

                if( is_empty_name )
                {
                    eh.AdditionalInfo.Add( Localization.Cmd2_GS_BadDefaultEnv_EmptyName );
                }

                // The empty entry separates the specific problems from the LoadGS hint in the
                // AdditionalInfo list.
                eh.AdditionalInfo.Add( string.Empty );
                eh.AdditionalInfo.Add( "You can also try 'NDICmd LoadGS [filename]' to initialize the GS with your desired values." );
                rc.Reports.Add( eh );

                return null;
            }

            // Example: RootDir "C:\Envs" and Name "Dev" give "C:\Envs\Dev"; a trailing separator
            // on RootDir yields the same path.
            string search_root = Path.Combine( explorer.RootDir, explorer.Name );
            // The directory check comes before the recorder lookup, so a recorded environment
            // whose folder is gone is reported as a missing directory rather than returned.
            if( !FileSystemUtils.DirectoryExists( search_root ) )
            {
                if( okay_if_it_doesnt_exist )
                {
                    return null;
                }

                ErrorTextAndHelp eh = new ErrorTextAndHelp( ProblemSeverity.FATAL_UNRECOVERABLE, bad_kil, help );
                eh.AdditionalInfo.Add( string.Format( Localization.Cmd2_GS_NoDirectoryExistsThere, search_root ) );
                rc.Reports.Add( eh );

                return null;
            }

#pragma warning disable 612
            IEnvironmentInfo ei = recorder.Environments
                .Where( e => string.Compare( Path.Combine( e.Root, e.Name ), search_root, ignoreCase: true ) == 0 )
                .FirstOrDefault();
#pragma warning restore 612

            if( ei == null )
            {
                if( okay_if_it_doesnt_exist )
                {
                    return null;
                }

                ErrorTextAndHelp eh = new ErrorTextAndHelp( ProblemSeverity.FATAL_UNRECOVERABLE, bad_kil, help );
                eh.AdditionalInfo.Add( string.Format( Localization.Cmd2_GS_NoNdiInstalledEnvThere, search_root ) );
                rc.Reports.Add( eh );

                return null;
            }

            return ei;
        }

        /// <summary>
        /// Same blank-name-or-root test as GetRecordedIEnvironmentInfoFromGS, but it neither
        /// touches the file system nor adds reports, so it works as a cheap pre-check.
        /// </summary>
        internal static bool IsGSEnvironmentInfoFilledOut( this IGlobalAppState gs )
        {
            gsEnvironmentSelector explorer = gs.DefaultEnvironment;
            bool is_empty_name = string.IsNullOrWhiteSpace( explorer.Name );
            bool is_empty_root = string.IsNullOrWhiteSpace( explorer.RootDir );
            if( is_empty_root || is_empty_name )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the recorded environment whose combined Root and Name equals the process's
        /// current directory, ignoring case, or null if there is none. A subdirectory of an
        /// environment does not match, because the comparison is on the whole path.
        /// </summary>
        internal static IEnvironmentInfo FindRecordedIEnvironmentInfoFromCurDir( this IRecorder recorder )
        {
            string cur_dir = Environment.CurrentDirectory;

#pragma warning disable 612
            IEnvironmentInfo ei = recorder.Environments
                .Where( e => string.Compare( Path.Combine( e.Root, e.Name ), cur_dir, ignoreCase: true ) == 0 )
                .FirstOrDefault();
#pragma warning restore 612
            return ei;
        }
    }

    /// <summary>
    /// Query source over the application context's LocationBaseUriMapping. The instance is also its
    /// own editable filter, and that filter's Kind and Name narrow the results.
    /// </summary>
    internal sealed class qsrcManifestSources : ITypedQuerySource<mxServerIdentifier>, IGenericQuerySource, IUserEditableFilter
    {
        private const string kName = "Manifest:Sources";
        /// <summary>
        /// Starts with no Kind and no Name set, so an unconfigured query returns every mapping
        /// entry.
        /// </summary>
        private mxServerIdentifier m_filter = new mxServerIdentifier();
        /// <summary>
        /// Help text for the filter's properties; the allowed values for Kind are the
        /// AuthenticationMode enum names, read when the instance is constructed.
        /// </summary>
        private List<mxFilterPropertyHelp> m_filter_help = new List<mxFilterPropertyHelp>
        {
            new mxFilterPropertyHelp()
            {
                PropertyName = "Name",
                HelpAndSuggestions = "Any data sources not matching the filter will be " +
                    "removed during the query. If null, no name-based filtering occurs."
            },
            new mxFilterPropertyHelp()
            {
                PropertyName = "Kind",
                HelpAndSuggestions = "Specifies the mode used when seeking a Manifest data source. " +
                    "If set, only data sources of the same kind will be returned during the query.",
                OnlyAllowedValues = new List<string>( Enum.GetNames( typeof( AuthenticationMode ) ) )
            }
        };
        private readonly IApplicationContext _appState;

        public qsrcManifestSources( IApplicationContext appState )
        {
            _appState = appState;
        }

        /// <summary>
        /// Builds a lazy sequence with one mxServerIdentifier per mapping entry. It then applies
        /// Kind as an exact match and Name through NDICmdUtils.MatchPattern, in that order.
        /// queried_state grows with each filter applied, e.g. "kind = X name = Y ", so a no-results
        /// report names the filters that emptied the list. Each Any call and the final ToList
        /// enumerate the mapping again.
        /// </summary>
        private List<mxServerIdentifier> _query( CommandOutput co )
        {
            IEnumerable<mxServerIdentifier> to_return;
            string queried_state = string.Empty;

            to_return = _appState.LocationBaseUriMapping.Select( tup => new mxServerIdentifier()
            {
                Name = tup.Key,
                Kind = tup.Value.AuthenticationMode,
                URL = tup.Value.Uri
            } );

            if( m_filter.Kind.HasValue )
            {
                queried_state += string.Format( "kind = {0} ", m_filter.Kind.Value );
                to_return = to_return.Where( s => s.Kind == m_filter.Kind.Value );
            }
            // Runs even when no Kind filter was set, so an empty mapping also produces a
            // no-results report with an empty filter description.
            if( !to_return.Any() )
            {
                co.Reports.Add( QTSHelper.etahNoResults( queried_state ) );
                return to_return.ToList();
            }

            // Name is checked only when it contains non-whitespace text; a blank name means no
            // name filtering.
            if( !string.IsNullOrWhiteSpace( m_filter.Name ) )
            {
                queried_state += string.Format( "name = {0} ", m_filter.Name );
                to_return = to_return.Where( entry => NDICmdUtils.MatchPattern( entry.Name, m_filter.Name ) );
                if( !to_return.Any() )
                {
                    co.Reports.Add( QTSHelper.etahNoResults( queried_state ) );
                    return to_return.ToList();
                }
            }

            return to_return.ToList();
        }

        DataOriginKind IGenericQuerySource.DataOrigin
        {
            get { return DataOriginKind.engine_access; }
        }

        string IGenericQuerySource.HelpAboutDataResults
        {
            get
            {
                return "This query finds all of the sources for the " +
                    "Manifest data that the NDI software can attach to. NDI will " +
                    "need one of these to be set when it checks for data updates.";
            }
        }

        IReadOnlyList<string> IGenericQuerySource.OtherQuerySourcesReliedUpon
        {
            get { return QTSHelper.EmptyListOfStrings; }
        }

        string IGenericQuerySource.QueryName
        {
            get { return kName; }
        }

        Type IGenericQuerySource.ReturnElementType
        {
            get { return typeof( mxServerIdentifier ); }
        }

        IUserEditableFilter IGenericQuerySource.UserEditableFilter
        {
            get { return this; }
        }

        /// <summary>
        /// The typed and untyped entry points share _query. Each call builds a new List, which
        /// serves as both IList and IReadOnlyList.
        /// </summary>
        System.Collections.IList IGenericQuerySource.GenericQuery( CommandOutput co )
        {
            return _query( co );
        }

        IReadOnlyList<mxServerIdentifier> ITypedQuerySource<mxServerIdentifier>.Query( CommandOutput co )
        {
            return _query( co );
        }

        IReadOnlyList<mxFilterPropertyHelp> IUserEditableFilter.FilterPropertyHelp
        {
            get { return m_filter_help; }
        }

        object IUserEditableFilter.FilterObject
        {
            get { return m_filter; }
            // The setter casts to mxServerIdentifier, so assigning any other type throws
            // InvalidCastException.
            set { m_filter = ( mxServerIdentifier ) value; }
        }

        IGenericQuerySource IUserEditableFilter.Owner
        {
            get { return this; }
        }
    }

    /// <summary>
    /// Query source over the fixed Locale enumeration with an optional single-locale filter. It
    /// needs no context or recorder, which fits its static_info origin.
    /// </summary>
    internal sealed class qsrcManifestLanguages : ITypedQuerySource<mxLocale>, IGenericQuerySource, IUserEditableFilter
    {
        private const string kName = "Manifest:ServerLocale";
        private mxLocale m_filter = new mxLocale();
        private List<mxFilterPropertyHelp> m_filter_help = new List<mxFilterPropertyHelp>
        {
            new mxFilterPropertyHelp()
            {
                PropertyName = "Locale",
                HelpAndSuggestions = "Any locale not matching the filter will be " +
                    "removed during the query. If null, no filtering occurs.",
                OnlyAllowedValues = new List<string>( Enum.GetNames( typeof( Locale ) ) )
            }
        };

        /// <summary>
        /// Wraps every Locale value in the order Enum.GetValues returns them, then keeps only exact
        /// matches if the filter's Locale has a value. Example: with no filter set, the result
        /// holds one mxLocale per enum value; with a filter set to one member, it holds just that
        /// one.
        /// </summary>
        private List<mxLocale> _query( CommandOutput co )
        {
            IEnumerable<mxLocale> to_return;
            string queried_state = string.Empty;

            Array all_locales = Enum.GetValues( typeof( Locale ) );
            List<mxLocale> ls_locales = new List<mxLocale>( all_locales.Length );
            foreach( Locale locale in all_locales )
            {
                ls_locales.Add( new mxLocale( locale ) );
            }
            to_return = ls_locales;

            //If we have a filter to use...
            if( m_filter.Locale.HasValue )
            {
                queried_state += string.Format( "locale = {0} ", m_filter.Locale.Value );
                to_return = to_return.Where( s => s.Locale == m_filter.Locale.Value );
            }
            // An empty result is reported but still returned as an empty list rather than null;
            // both branches return the same thing.
            if( !to_return.Any() )
            {
                co.Reports.Add( QTSHelper.etahNoResults( queried_state ) );
                return to_return.ToList();
            }

            return to_return.ToList();
        }

        DataOriginKind IGenericQuerySource.DataOrigin
        {
            get { return DataOriginKind.static_info; }
        }

        string IGenericQuerySource.HelpAboutDataResults
        {
            get
            {
                return "This query finds the set of text locales that may be " +
                    "requested when requesting Manifest data from a server source. It does not " +
                    "apply to an 'Offline' source.";
            }
        }

        IReadOnlyList<string> IGenericQuerySource.OtherQuerySourcesReliedUpon
        {
            get { return QTSHelper.EmptyListOfStrings; }
        }

        string IGenericQuerySource.QueryName
        {
            get { return kName; }
        }

        Type IGenericQuerySource.ReturnElementType
        {
            get { return typeof( mxLocale ); }
        }

        IUserEditableFilter IGenericQuerySource.UserEditableFilter
        {
            get { return this; }
        }

        System.Collections.IList IGenericQuerySource.GenericQuery( CommandOutput co )
        {
            return _query( co );
        }

        IReadOnlyList<mxLocale> ITypedQuerySource<mxLocale>.Query( CommandOutput co )
        {
            return _query( co );
        }

        IReadOnlyList<mxFilterPropertyHelp> IUserEditableFilter.FilterPropertyHelp
        {
            get { return m_filter_help; }
        }

        object IUserEditableFilter.FilterObject
        {
            get { return m_filter; }
            // Only mxLocale is accepted; any other type throws InvalidCastException.
            set { m_filter = ( mxLocale ) value; }
        }

        IGenericQuerySource IUserEditableFilter.Owner
        {
            get { return this; }
        }
    }
}
