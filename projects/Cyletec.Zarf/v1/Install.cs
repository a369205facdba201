using Newtonsoft.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Converters;
using ProtoBuf;


namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// Commands run during install, plus what to do when one of them fails.
    /// </summary>
    [ProtoContract]
    public class Install : ZarfCommandList
    {
        //Actual commands to execute
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(1)]
        public IList<Command> CommandList { get; set; }

        //Tells us what to do if one of the "commands" fails.  Typically we'd just undo the
        //deed of installing something as if we'd never installed it.  But if you have some
        //weirdo case, you have the option of saying TryDelete or TryUninstall
        [ProtoMember(2)]
        public RollbackAction? RollBack { get; set; }
 
        //This gets shown to the user after the install
        [ProtoMember(3)]
        public DualText PostInstallText { get; set; }


        /// <summary>
        /// Plain JSON with default naming. This differs from JsonFile.Serialize, which uses
        /// camelCase.
        /// </summary>
        public static Install Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<Install>(json);
        }

        public static string Serialize(Install instance)
        {
            return JsonConvert.SerializeObject(instance);
        }

        /// <summary>
        /// The JSON holds the names "TryDelete" and "TryUninstall" as strings. A null RollBack
        /// means neither of them was requested.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum RollbackAction
        {
            TryDelete,
            TryUninstall
        }
    }
}
