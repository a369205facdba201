using Cyletec.Mugen.Extensions;
using Cyletec.NDI.Utilities.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Internal representation of a product.   It is derived from a knowledge package in the manifest file.
    /// Knowledge packages have been renamed to products for simplicity sake, and also allows for the grouping
    /// of packages into one logical area for UX.   They may also contain a set of categories.
    ///
    /// Products are also where the idea for platforms come from.   A knowledge package in the manifest file
    /// does not include a platform, that comes from the product map.   Then from the product map the
    /// products information along with the platform ID is given to this product.
    /// </summary>
    public class Product : PackageGroup, IProduct
    {
        /// <summary>
        /// Clones and returns a new Product.
        /// </summary>
        public new IProduct Clone()
        {
            Product product = new Product();
            product.Copy(this);

            // Only the clone gets the name as a fallback description; the source object keeps its
            // null description.
            if (product.Description == null)
            {
                product.Description = product.Name;
            }

            return product;
        }

        /// <summary>
        /// Checks whether this is the NoProduct product.
        /// </summary>
        public bool IsNoProduct()
        {
            // The NoProduct product is identified by the GUID derived from -1, not by its name.
            return ToPseudoId(-1) == Id;
        }

        /// <summary>
        /// Checks whether there are no manifest problems
        /// and the product has at least one release.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // The standard product is matched by reference and is valid even with errors or no
                // releases; any other product needs no errors and at least one release ref.
                return (object)this == (object)ProductExtensions.StandardProduct ||
                    (!Errors.Any() && ReleaseRefs.Any());
            }
        }

        /// <summary>
        /// Returns the display name for a product.<br />
        /// It will include the description if provided, and will exclude
        /// the description if the description is the same as the Name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // The description is appended in parentheses only when it is non-empty and differs
                // from the name, for example "Tools (Debug tools)".
                return Name + (string.IsNullOrEmpty(Description) || Name.Equals(Description) ? "" : " (" + Description + ")");
            }
        }

        /// <summary>
        /// Gets the unique releases.
        /// </summary>
        /// <remarks>
        /// Returns the releases from the product member.
        /// If the product member doesn't exist, returns the releases collection instead.
        /// </remarks>
        public IEnumerable<IRelease> UniqueReleases
        {
            get
            {
                // Manifest must already be set, otherwise this throws.
                var noProduct = Manifest.Products.Where(p => p.IsNoProduct()).FirstOrDefault();

                // Releases shared with the NoProduct product are removed; if that product has no
                // release refs, all releases are returned.
                return noProduct != null && noProduct.ReleaseRefs.Any() ? Releases.Except(noProduct.Releases) : Releases;
            }
        }
    }
}
