/*
 * A plain data holder that pairs one bundle with a sequence of releases.
 */
using System.Collections.Generic;

namespace Cyletec.Mugen.Extensions
{
    public class BundleConflict
    {
        #region Properties
        public IBundle Bundle { get; set; }
        public IEnumerable<IRelease> Releases { get; set; }
        #endregion
    }
}
