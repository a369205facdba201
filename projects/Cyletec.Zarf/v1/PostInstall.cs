/*
 * Holds the ordered commands of the post-install step, for both JSON and protobuf serialization.
 */
using Newtonsoft.Json;
using ProtoBuf;
using System.Collections.Generic;

namespace Cyletec.Zarf.v1
{
    [ProtoContract]
    public class PostInstall : ZarfCommandList
    {
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(1)]
        public IList<Command> CommandList { get; set; }
    }
}
