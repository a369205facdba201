namespace Cyletec.Mugen.Serializers
{
    /// <summary>
    /// The product serializer.
    /// </summary>
    public class ProductSerializer : PackageGroupSerializer<Product, IProduct>
    {
        /// <summary>
        /// Gets the element tag for the product.
        /// </summary>
        public override string ElementTag
        {
            get
            {
                // This tag is the only difference from the base package-group serializer.
                return "Product";
            }
        }
    }
}
