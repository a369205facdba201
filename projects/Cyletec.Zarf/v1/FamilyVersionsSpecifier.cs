/*
 * Pairs a product family with the versions wanted of it. The three empty subclasses only mark
 * whether that pairing is a dependency, a compatibility or an add-on target.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ProtoBuf;


namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// ProtoInclude tags 500 to 502 let protobuf-net write and read the concrete subclass through
    /// the abstract base. They must stay distinct from member tags 1 and 2, and must not change
    /// once data has been stored.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(500, typeof(DependenciesSpecifier))]
    [ProtoInclude(501, typeof(CompatibilitiesSpecifier))]
    [ProtoInclude(502, typeof(AddOnToSpecifier))]
    public abstract class FamilyVersionsSpecifier
    {
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(1)]
        public FamilyInfo Family { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(2)]
        public ICollection<TargetVersionSpecifier> Versions { get; set; }
    }


    [ProtoContract]
    public class DependenciesSpecifier : FamilyVersionsSpecifier
    {
    }


    [ProtoContract]
    public class CompatibilitiesSpecifier : FamilyVersionsSpecifier
    {
    }

    [ProtoContract]
    public class AddOnToSpecifier : FamilyVersionsSpecifier   // This is basically a marker.
    {
    }
}
