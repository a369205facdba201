/*
 * Checks products, their toolset options and their releases against platforms.
 * GetCompatibleProducts keeps products whose IsCompatible check passes. GetCompatibleToolSets
 * walks a product's releases to pick toolsets for one platform. The Contains helpers test release
 * membership in one product or in several.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyletec.NDI.Common;

namespace Cyletec.Mugen.Extensions
{
    public static class ProductExtensions
    {
        public static readonly IProduct StandardProduct = new Product()
        {
            Name = Localization.InstallerViewModel_AllProducts,
            Description = Localization.InstallerViewModel_AllProducts,
        };

        /// <summary>
        /// The Where is lazy, so IsCompatible runs each time the result is enumerated.
        /// </summary>
        public static IEnumerable<IProduct> GetCompatibleProducts(
            this IEnumerable<IProduct> products, IPlatform platform)
        {
            if (products == null || platform == null)
                return Enumerable.Empty<IProduct>();

            return products.Where(product => product.IsCompatible(platform));
        }
        
        /// <summary>
        /// The result list is not de-duplicated, so several toolset releases of one family add the
        /// same toolset more than once.
        /// </summary>
        public static IEnumerable<IOption> GetCompatibleToolSets(
            this IProduct product, IEnumerable<IOption> allToolsets, 
            IPlatform platform)
        {
            var compatibleToolsets = new List<IOption>();

            foreach (var pr in product.Releases)
            {
                if (pr.Family.IsToolSet() && pr.Platforms.Contains(platform))
                {
                    var toolset = pr.Family.GetToolSet();
                    // A documentation toolset is kept only when some other non-recorder release in
                    // the product is compatible with one of the toolset's platform-matching
                    // releases. Membership in allToolsets is never checked for it.
                    if (toolset.IsDocumentation())
                    {
                            var sdks = toolset.GetReleases().Where(sdk => !sdk.RecorderOnly &&
                                                            sdk.Platforms.Contains(platform));
                        
                        if (product.Releases.Any(r => !r.RecorderOnly && !sdks.Contains(r) && r.IsCompatibleWithAny(sdks)))
                            compatibleToolsets.Add(toolset);
                    }
                    else if (allToolsets.Contains(toolset))
                    {
                        compatibleToolsets.Add(toolset);
                    }
                }
            }

            return compatibleToolsets;
        }

        public static bool IsCompatible(this IProduct product, IPlatform platform)
        {
            // A product with no releases is never compatible.
            if (product == null || platform == null || !product.Releases.Any())
                return false;

            // An empty PlatformId is treated as the NX platform.
            if (product.PlatformId == Guid.Empty)
            {
                return platform.Guid == Constants.Platforms.NX;
            }

            return platform.Guid == product.PlatformId;
        }

        public static bool Contains(this IProduct product, IRelease release)
        {
            return product.Releases.Contains(release);
        }

        /// <summary>
        /// Unlike the overload above, this is a plain static method and not an extension.
        /// </summary>
        public static bool Contains(IEnumerable<IProduct> products, IRelease release)
        {
            return products.Any(product => product.Contains(release));
        }

        static IEnumerable<IRelease> GetCompatibleReleases(IEnumerable<IRelease> releases, IEnumerable<IPlatform> platforms)
        {
            return releases.Where(release => IsCompatibleRelease(release, platforms));
        }

        static bool IsCompatibleRelease(IRelease release, IEnumerable<IPlatform> platforms)
        {
            // A release must support every listed platform. With platforms {A,B} and a release on
            // {A,B,C}, the intersection has 2 items, equal to 2, so it passes. A duplicate in
            // platforms makes the counts differ.
            return release.Platforms.Intersect(platforms).Count() == platforms.Count();
        }
    }
}
