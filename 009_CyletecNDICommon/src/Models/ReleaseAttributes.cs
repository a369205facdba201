using System;

namespace Cyletec.NDI.Common.Models
{
    /// <summary>
    /// Bit flags that may be combined.
    /// </summary>
    [Flags]
    public enum ReleaseAttributes
    {
        None = 0,
        Global = 1 << 0,
        PreRelease = 1 << 1,
        RollbackUnsafe = 1 << 2
    }
}
