/*
 * Serializes Bundle package groups under the "Bundle" element tag.
 */
namespace Cyletec.Mugen.Serializers {
    public class BundleSerializer : PackageGroupSerializer<Bundle, IBundle> {
        public override string ElementTag => "Bundle";
    }
}
