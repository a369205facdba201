/*
 * Declares contracts for named data sources that are queried through a CommandOutput and named
 * targets that accept pushed lists. Each contract has an untyped form that works on IList and
 * Type, plus generic forms that add typed access. A storage target can also present itself as a
 * query source. A query source may expose a user-editable filter whose Owner points back to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Cyletec.DevInterface.CommandlineParser;

namespace Cyletec.DevInterface.CommandLineApp
{
    public enum DataOriginKind
    {
        // Fixed at compile time, internal values
        FixedAtCompileTime,
        // On a fixed, heavily-used source, but from the external world, retrieved at run-time
        DynamicallyDiscovered,                                                  
        // Where code can "push" data in for a time-lapse, then still get to use it afterward
        SetViaManualUpdate,
        Database, Command, Session, engine_access, static_info, user_prepared_data, _Static
    }

    public interface IGenericQuerySource 
    {
        string QueryName { get; }
        string HelpAboutDataResults { get; }
        DataOriginKind DataOrigin { get; }
        IReadOnlyList<string> OtherQuerySourcesReliedUpon { get; }
        Type ReturnElementType { get; }
        /// <summary>
        /// Untyped counterpart of ITypedQuerySource.Query; ReturnElementType describes what the
        /// returned list holds.
        /// </summary>
        IList GenericQuery(CommandOutput co);
        IUserEditableFilter UserEditableFilter { get; }
    }

    public interface ITypedQuerySource<X> : IGenericQuerySource
    {
        IReadOnlyList<X> Query(CommandOutput co);
    }

    public interface IGenericStorageTarget 
    {
        string TargetName { get; }
        string HelpAboutDataSetting { get; }
        Type InputElementType { get; }
        Type ReturnElementType { get; }
        int? MaximumEntriesAllowed { get; }
        /// <summary>
        /// Reports the outcome of the push as a bool.
        /// </summary>
        bool PushDataToTarget(IList data, CommandOutput co);
        IList CurrentUntypedData { get; }
        IGenericQuerySource SelfAsQuerySource { get; }
    }

    /// <summary>
    /// A target whose input element type T may differ from the result type X it reports after a
    /// push.
    /// </summary>
    public interface ITransformationStorageTarget<T, X> : IGenericStorageTarget
    {
        bool PushDataToTarget(IList<T> data, CommandOutput co);
        IList<X> TypedDataPushResults { get; }
        ITypedQuerySource<X> SelfAsReturnTypeQuerySource { get; }
    }

    public interface ITypedStorageTarget<T> : IGenericStorageTarget
    {
        bool PushDataToTarget(IList<T> data, CommandOutput co);
        IList<T> CurrentTypedData { get; }
        ITypedQuerySource<T> SelfAsTypedQuerySource { get; }
    }

    public interface IUserEditableFilter
    {
        IGenericQuerySource Owner { get; }
        object FilterObject { get; set; }
        IReadOnlyList<mxFilterPropertyHelp> FilterPropertyHelp { get; }
    }

}
