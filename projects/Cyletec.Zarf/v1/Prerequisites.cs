/*
 * Holds ordered prerequisite commands; ZarfNdiInstructions uses this type for both install and
 * uninstall prerequisites.
 */
using Newtonsoft.Json;
using ProtoBuf;
using System.Collections.Generic;

namespace Cyletec.Zarf.v1
{
    [ProtoContract]
    public class Prerequisites : ZarfCommandList
    {
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(1)]
        public IList<Command> CommandList { get; set; }
    }
}
