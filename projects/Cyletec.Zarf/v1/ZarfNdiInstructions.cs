using System.Collections.Generic;
using Newtonsoft.Json;
using ProtoBuf;


namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// Top-level instruction file tying together the install, uninstall, prerequisite and
    /// post-install command lists.
    /// </summary>
    [ProtoContract]
    public class ZarfNdiInstructions : JsonFile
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
                return "Zarf/1 - DeployInstructions";
            }
        }

        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(1)]
        public Install Install { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(2)]
        public Uninstall Uninstall { get; set; }

        [ProtoMember(3)]
        public Prerequisites Prerequisites { get; set; }

        /// <summary>
        /// This reuses the Prerequisites type. Only the protobuf tag and the property name
        /// distinguish it from the install prerequisites.
        /// </summary>
        [ProtoMember(4)]
        public Prerequisites UninstallPrerequisites { get; set; }

        [ProtoMember(5)]
        public PostInstall PostInstall { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(6)]
        public string InstallDirectory { get; set; }

        /// <summary>
        /// A null dictionary means no registry keys are declared.
        /// </summary>
        [ProtoMember(7)]
        public IDictionary<string, string> RegistryKeys { get; set; }

        /* Is tied to the temp representation of the ZARF binary, based on its sha1 hash value.  When true,
         * creates an accessible temp directory from zarf_artifacts/%hash%/bin 
         */
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(8)]
        public bool LogicRequiresContentsFromBinFolder { get; set; }
    }
}
