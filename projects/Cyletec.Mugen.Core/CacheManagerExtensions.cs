/*
 * Returns the releases from a given list that are not found in the cache manager's cache location,
 * in their input order.
 */
using System.Collections.Generic;
using Cyletec.Mugen.Extensions;

namespace Cyletec.Mugen
{
  public static class CacheManagerExtensions
  {
    public static IList<IRelease> FindNonCachedPackages(this ICacheManager cacheManager, IList<IRelease> packagesToCheck)
    {
      var packagesToInstall = new List<IRelease>();
      // With no cache location, no release is reported as missing.
      if (string.IsNullOrEmpty(cacheManager.CacheLocation)) return packagesToInstall;

      foreach (var package in packagesToCheck)
      {
        if (!package.IsPackageInCache(cacheManager.CacheLocation))
          packagesToInstall.Add(package);
      }
      return packagesToInstall;
    }
  }
}
