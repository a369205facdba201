using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Two releases are the same package when their ids are equal (Manifest.Join uses it to find
    /// recorder releases that the manifest lacks).
    /// </summary>
    public class PackageEqualityComparer : IEqualityComparer<IRelease>
    {
        public bool Equals(IRelease x, IRelease y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.Id == y.Id;
        }

        public int GetHashCode(IRelease release)
        {
            return release?.Id.GetHashCode() ?? 0;
        }
    }
}
