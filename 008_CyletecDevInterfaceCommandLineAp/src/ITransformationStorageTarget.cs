using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen.Runtime;
using System.Collections;
using System.Collections.Generic;

namespace Cyletec.DevInterface.CommandLineApp
{
    // Transformation targets are a specialization of storage targets: data pushed in
    // produces results of another type that can in turn be queried.
    internal interface ITransformationStorageTarget<T,X> : IGenericStorageTarget
    {
        /// <summary>
        /// Input is of type T and results are of type X, matching InputElementType and
        /// ReturnElementType.
        /// </summary>
        bool PushDataToTarget(IList<T> data, CommandOutput co);

        /// <summary>
        /// These are the results of the push, of type X.
        /// </summary>
        IList<X> TypedDataPushResults { get; }

        ITypedQuerySource<X> SelfAsReturnTypeQuerySource { get; }
    }
}
