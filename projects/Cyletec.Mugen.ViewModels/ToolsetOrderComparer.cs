using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Orders IOption entries by their Order value.
    /// </summary>
    internal class ToolsetOrderComparer : IComparer<IOption>
    {
        /// <summary>
        /// Compares two IOption objects, using IOption.Order.
        /// </summary>
        /// <param name="x">The first IOption object to compare.</param>
        /// <param name="y">The second IOption object to compare.</param>
        /// <returns>A negative value if x has a lower Order value than y, a positive value if x has a higher Order value than y, or 0 if they're equal.</returns>
        public int Compare(IOption x, IOption y)        
        {
            // A null argument throws here. Callers must pass non-null options.
            return x.Order.CompareTo(y.Order);
        }
    }
}
