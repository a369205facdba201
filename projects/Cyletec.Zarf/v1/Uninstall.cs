using System.Collections.Generic;
using Newtonsoft.Json;
using ProtoBuf;


namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// Commands run during uninstall and the text shown once they all succeed.
    /// </summary>
    [ProtoContract]
    public class Uninstall
    {
        //Actual commands to execute
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(1)]
        public IList<Command> CommandList { get; set; }

        //This gets shown to the user when everything was successful
        [ProtoMember(2)]
        public DualText PostRemovalText { get; set; }


        /// <summary>
        /// Uses the same default, non-camelCase JSON naming as Install.
        /// </summary>
        public static Uninstall Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<Uninstall>(json);
        }

        public static string Serialize(Uninstall instance)
        {
            return JsonConvert.SerializeObject(instance);
        }
    }
}
