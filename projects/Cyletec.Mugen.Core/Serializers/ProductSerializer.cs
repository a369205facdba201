/*
 * Specializes the generic package-group serializer for products. Its only member supplies
 * "Product" as the element tag, so all reading and writing behaviour comes from the base class.
 */
using System.IO;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Common;
using Cyletec.NDI.Infrastructure;
using File = System.IO.File;

namespace Cyletec.Mugen.Serializers
{
    public class ProductSerializer : PackageGroupSerializer<Product, IProduct>
    {
        #region Properties
        public override string ElementTag
        {
            get
            {
                return "Product";
            }
        }
        #endregion
    }
}
