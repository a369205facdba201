/*
 * Keeps user-selected data in memory so later commands can read it back. AbstractSelectedT<T>
 * holds one list that is both a storage target, filled through PushDataToTarget, and a query
 * source that returns that list. Subclasses supply only a name, a help string and _set_it, which
 * decides whether a push is accepted and replaces the contents. The core-release holder rejects
 * any batch containing a release whose Upconverted.IsSDK is false; the release and family holders
 * accept anything.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal abstract class AbstractSelectedT<T>
        : ITypedStorageTarget<T>
        , IGenericStorageTarget
        , ITypedQuerySource<T>
        , IGenericQuerySource
    {
        #region Target
        /// <summary>
        /// The single backing list. CurrentTypedData, CurrentUntypedData, Query and GenericQuery
        /// all hand out this same instance rather than a copy, so callers see later pushes and any
        /// edits made through it.
        /// </summary>
        protected List<T> m_current_data = new List<T>();

        System.Collections.Generic.IList<T> ITypedStorageTarget<T>.CurrentTypedData => m_current_data;
        protected abstract string _name { get; }
        protected abstract string _info { get; }

        System.Collections.IList IGenericStorageTarget.CurrentUntypedData => m_current_data;
        string IGenericStorageTarget.HelpAboutDataSetting => _info;
        System.Type IGenericStorageTarget.InputElementType => typeof( T );
        /// <summary>
        /// null means there is no limit on the number of entries.
        /// </summary>
        int? IGenericStorageTarget.MaximumEntriesAllowed => null;
        System.Type IGenericStorageTarget.ReturnElementType => typeof( T );
        IGenericQuerySource IGenericStorageTarget.SelfAsQuerySource => this;
        ITypedQuerySource<T> ITypedStorageTarget<T>.SelfAsTypedQuerySource => this;
        string IGenericStorageTarget.TargetName => _name;

        /// <summary>
        /// The untyped push casts the incoming list to IList&lt;T&gt;; a list that does not
        /// implement IList&lt;T&gt; throws InvalidCastException before _set_it runs.
        /// </summary>
        bool IGenericStorageTarget.PushDataToTarget( System.Collections.IList data, CommandOutput co )
        {
            return _set_it( (System.Collections.Generic.IList<T>) data, co );
        }

        bool ITypedStorageTarget<T>.PushDataToTarget(
              System.Collections.Generic.IList<T> data, CommandOutput co )
        {
            return _set_it( data, co );
        }

        /// <summary>
        /// Returns true when the push is accepted. The core-release holder returns false and adds a
        /// report to co when it rejects one.
        /// </summary>
        protected abstract bool _set_it( System.Collections.Generic.IList<T> data, CommandOutput co );

        #endregion Target
        #region Query
        string IGenericQuerySource.QueryName => _name;
        string IGenericQuerySource.HelpAboutDataResults => _info;
        DataOriginKind IGenericQuerySource.DataOrigin => DataOriginKind.user_prepared_data;
        IReadOnlyList<string> IGenericQuerySource.OtherQuerySourcesReliedUpon => QTSHelper.EmptyListOfStrings;
        System.Type IGenericQuerySource.ReturnElementType => typeof( T );
        /// <summary>
        /// No filter, so queries always return the whole stored list.
        /// </summary>
        IUserEditableFilter IGenericQuerySource.UserEditableFilter => null;

        System.Collections.Generic.IReadOnlyList<T> ITypedQuerySource<T>.Query(
              CommandOutput co )
        {
            return m_current_data;
        }

        System.Collections.IList IGenericQuerySource.GenericQuery( CommandOutput co )
        {
            return m_current_data;
        }

        #endregion Query
    }

    internal sealed class XXXXXXqdstSelectedCoreReleases : AbstractSelectedT<mxRelease>
    {
        internal const string kName = "Selected:CoreReleases";

        protected sealed override string _name => kName;
        protected sealed override string _info => "Holds so-called 'Core' Releases. These Releases are " +
            "the ones that all other software delare compatibility with.";

        /// <summary>
        /// Validates before clearing, so a rejected push leaves the previous selection intact, and
        /// an empty push clears and succeeds. Example: pushing three releases where one has
        /// Upconverted.IsSDK false adds one fatal report, returns false and keeps the old contents.
        /// </summary>
        protected sealed override bool _set_it( System.Collections.Generic.IList<mxRelease> data, CommandOutput co )
        {
            if( data.Count == 0 )
            {
                m_current_data.Clear();
                return true;
            }

            if( data.All( mxr => mxr.Upconverted.IsSDK ) )
            {
                m_current_data.Clear();
                m_current_data.AddRange( data );
                return true;
            }

            //NOT OKAY
            string bad_news = "One or more of the releases are not Core Releases. Can't continue.";
            string help = "Please re-check the data on the Releases to ensure that IsCoreRelease is true.";
            ErrorTextAndHelp error = new ErrorTextAndHelp( Cyletec.DevInterface.CommandlineParser.ProblemSeverity.FATAL_UNRECOVERABLE, bad_news, help );
            co.Reports.Add( error );
            return false;
        }
    }

    internal sealed class qdstSelectedReleases : AbstractSelectedT<mxRelease>
    {
        internal const string kName = "Selected:Releases";

        protected sealed override string _name => kName;
        protected sealed override string _info => "Holds user-selected Releases.";

        /// <summary>
        /// Replaces the contents with whatever is pushed, with no validation; an empty push just
        /// clears the selection.
        /// </summary>
        protected sealed override bool _set_it( System.Collections.Generic.IList<mxRelease> data, CommandOutput co )
        {
            m_current_data.Clear();
            if( data.Count != 0 )
            {
                m_current_data.AddRange( data );
            }
            return true;
        }
    }

    internal sealed class XXXXXXqdstSelectedFamilies : AbstractSelectedT<mxFamily>
    {
        internal const string kName = "Selected:Families";

        protected sealed override string _name => kName;
        protected sealed override string _info => "Holds user-selected Families.";

        /// <summary>
        /// Same replace-everything rule as qdstSelectedReleases, applied to families.
        /// </summary>
        protected sealed override bool _set_it( System.Collections.Generic.IList<mxFamily> data, CommandOutput co )
        {
            m_current_data.Clear();
            if( data.Count != 0 )
            {
                m_current_data.AddRange( data );
            }
            return true;
        }
    }
}
