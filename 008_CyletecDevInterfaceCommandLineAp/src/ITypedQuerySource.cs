/*
 * Adds a query that returns typed elements to the untyped query source contract, along with a
 * data-origin kind.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen.Runtime;
using System.Collections.Generic;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal enum DataOriginKind { FixedAtCompileTime, DynamicallyDiscovered, SetViaManualUpdate }


    internal interface ITypedQuerySource<X> : IGenericQuerySource
    {
        IReadOnlyList<X> Query(CommandOutput co);
    }
}
