/*
 * A plain data holder with two sequences of release states, one for contents and one for
 * dependencies.
 */
using System.Collections.Generic;

namespace Cyletec.Mugen.Extensions
{
    public class BundleInstallerState
    {
        #region Properties
        public IEnumerable<BundleReleaseState> Contents { get; set; }
        public IEnumerable<BundleReleaseState> Dependencies { get; set; }
        #endregion
    }
}
