using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Orders IPlatform entries by their Order value.
    /// </summary>
    internal class PlatformOrderComparer :
        IComparer<IPlatform>
    {
        /// <summary>
        /// Ascending by Order. A null platform throws.
        /// </summary>
        public int Compare(IPlatform x, IPlatform y)
        {
            return x.Order.CompareTo(y.Order);
        }
    }
}
