/*
 * Ranks bundles by their Order value in ascending order, so sorting places the lowest Order first.
 */
using System.Collections.Generic;
using System.Linq;
using Cyletec.NDI;

namespace Cyletec.Mugen
{
    internal class BundleOrderComparer : IComparer<IBundle>
    {
        public int Compare(IBundle x, IBundle y)
        {
            if (x.Order > y.Order)
            {
                return 1;
            }
            else if (y.Order > x.Order)
            {
                return -1;
            }
            else
            {
                // Equal orders (for example both 3) tie, leaving their relative position to the
                // sort that uses this comparer.
                return 0;
            }
        }
    }
}
