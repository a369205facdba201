using System;
using System.Linq;
using Cyletec.NDI.Common;
using Cyletec.Mugen.Extensions;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents a Product built from releases and families and plato and whatnot
    /// </summary>
    public class Product : PackageGroup,IProduct
    {
        #region IProduct members
        /// <summary>
        /// Hides PackageGroup.Clone, so a call made through an IPackageGroup reference gets a
        /// PackageGroup, not a Product.
        /// </summary>
        public new IProduct Clone()
        {
            var clone = new Product();
            clone.Copy(this);
            // A clone with no description falls back to its Name, which makes DisplayName drop the
            // bracket prefix.
            if (clone.Description is null)
                clone.Description = clone.Name;
            return clone;
        }

        /// <summary>
        /// Does this product merely represent the "no product at all"?
        /// </summary>
        /// <returns>true if yes, false if not</returns>
        public bool IsNoProduct()
        {
            // The "no product" is the one whose Id is the pseudo Id generated for -1.
            return this.ToPseudoId(-1) == this.Id;
        }

        
        /// <summary>
        /// Is this product a goodie?  See intro/theory of operations documentation.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // The standard product is accepted by reference. Any other product needs no errors
                // and at least one release ref.
                return this == ProductExtensions.StandardProduct || (!Errors.Any() && ReleaseRefs.Any());
            }
        }

        /// <summary>
        /// Gets the presentation version of the display name to be shown for this product
        /// Presentation version prefixes the name with the description in brackets
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Name must not be null. For example, Name "Foo" with Description "Bar" gives
                // "[Bar]Foo".
                var descriptionPart = (string.IsNullOrEmpty(Description) || Name.Equals(Description)) ? string.Empty : "[" + Description + "]";
                return descriptionPart + Name;
            }
        }

        /// <summary>
        /// Returns releases contained in this product which have no dependencies with either this product or the NO product.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IRelease> UniqueReleases
        {
            get
            {
                // Needs a non-null Manifest, otherwise this throws. With no shared product, or one
                // without release refs, every release counts as unique.
                var sharedProduct = Manifest.Products.Where(p => p.IsNoProduct()).FirstOrDefault();
                if (sharedProduct is null || !sharedProduct.ReleaseRefs.Any())
                {
                    return Releases;
                }

                return Releases.Except(sharedProduct.Releases);
            }
        }
#endregion
    }
}
