/*
 * Adds a typed push, typed current contents and a typed query view on top of the untyped storage
 * target contract.
 */
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.Mugen.Runtime;
using System.Collections;
using System.Collections.Generic;

namespace Cyletec.DevInterface.CommandLineApp
{
    internal interface ITypedStorageTarget<T> : IGenericStorageTarget
    {
        bool PushDataToTarget(IList<T> data, CommandOutput co);
        IList<T> CurrentTypedData { get; }
        ITypedQuerySource<T> SelfAsTypedQuerySource { get; }
    }
}
