using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
	/// <summary>Sorts the PackageGroups by name</summary>
	class ProductOrderComparer : IComparer<IProduct>
	{
		public int Compare(IProduct x, IProduct y)
		{
			// When comparing, we want the NoProduct to be the very last element
			if (x.IsNoProduct ())
				return 1;
			// Reached only when x is a real product, so NoProduct sorts after it.
			if (y.IsNoProduct ())
				return -1;
			// Casts throw if a non-NoProduct item is not an IPackageGroup; name comparison uses
			// the current culture.
			return ((IPackageGroup)x).Name.CompareTo(((IPackageGroup)y).Name);
		}
	}
}
