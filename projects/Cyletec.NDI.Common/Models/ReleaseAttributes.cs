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
        RollbackUnsafe = 1 << 2,
        // Kept in the recorder and carried over into a new manifest (012/016 Manifest).
        Environment = 1 << 3,
        // Other names the callers use for the same bits.
        IsGlobal = Global,
        GlobalRelease = Global,
        All = Global,
        Unstable = PreRelease,
        Experimental = PreRelease,
        Preview = PreRelease,
        NoRollback = RollbackUnsafe,
        UnRollbackable = RollbackUnsafe,
        MasterableContained = Environment
    }
}
