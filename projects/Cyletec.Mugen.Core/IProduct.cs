/*
 * Extends IPackageGroup with validity, a display name, a no-product check and unique releases.
 */
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    public interface IProduct : IPackageGroup
    {
        bool IsNoProduct();
        bool IsValid { get; }
        string DisplayName { get; }
        IEnumerable<IRelease> UniqueReleases { get; }
    }
}
