/*
 * A package group seen as a product, which adds validity checks, a display name and unique
 * releases.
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
