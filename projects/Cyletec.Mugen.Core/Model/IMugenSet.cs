using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Set of manifest entities keyed by their Guid id (MugenSet&lt;T&gt; implements it).
    /// </summary>
    public interface IMugenSet<T> : IMugenSet<T, Guid>
    {
    }
}
