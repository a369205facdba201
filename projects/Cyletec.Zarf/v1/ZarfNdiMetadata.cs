using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// Metadata file listing the package's bin and logic files by inventory.
    /// </summary>
    [ProtoContract]
    public class ZarfNdiMetadata : JsonFile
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
                return "Zarf/1 - Meta";
            }
        }

        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(1)]
        public About About { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(2)]
        public List<FileInventory> BinPieces { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(3)]
        public List<FileInventory> LogicPieces { get; set; }

        /// <summary>
        /// Shown before installing when it is present. A null value means no warning.
        /// </summary>
        [ProtoMember(4)]
        public DualText WarningBeforeInstall { get; set; }
    }
}
