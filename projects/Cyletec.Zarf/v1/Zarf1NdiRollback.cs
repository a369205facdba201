using Newtonsoft.Json;
using ProtoBuf;
using System.Collections.Generic;

namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// Rollback record listing files whose signature still matches, files whose signature changed,
    /// files deleted and files not tracked. Protobuf tags 1 to 4 identify the fields on the wire,
    /// so renumbering them breaks data already stored.
    /// </summary>
    [ProtoContract]
    public class Zarf1NdiRollback : JsonFile
    {
        /// <summary>
        /// This constant is used to positively identify that a sub-ordinate component of Zarf
        /// is following the Zarf/v1 protocol. This constant will be present in all instances of
        /// the implementation of this interface, and its value is stable for a period of not less
        /// than one year, even across major versions.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        public static string Type
        {
            get
            {
                // Identifies the file kind. The value must stay stable because other components
                // match on it.
                return "Zarf/1 - Rollback";
            }
        }


        /// <summary>
        /// Unchanged files keep their full inventory, filename plus signature. The other lists hold
        /// only names.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(1)]
        public List<FileInventory> SigUnchanged { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(2)]
        public List<string> SigModified { get; set; }

        [ProtoMember(3)]
        public List<string> FilesDeleted { get; set; }

        [ProtoMember(4)]
        public List<string> FilesNotTracked { get; set; }
    }
}
