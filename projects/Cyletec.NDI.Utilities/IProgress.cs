/*
 * Reports progress as a pair of values, and also as a single value through System.IProgress<T2>.
 */
namespace Cyletec.NDI.Utilities
{
    using System;

    public interface IProgress<in T1, in T2> : IProgress<T2>
    {
        void Report(T1 value1, T2 value2);
    }
}
