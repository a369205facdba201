/*
 * Describes a package by pairing the product family it belongs to with the details of this
 * particular release.
 */
using ProtoBuf;
using Newtonsoft.Json;

namespace Cyletec.Zarf.v1
{
    [ProtoContract]
    public class About
    {
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(1)]
        public FamilyInfo Family { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(2)]
        public ReleaseInfo Release { get; set; }
    }
}
