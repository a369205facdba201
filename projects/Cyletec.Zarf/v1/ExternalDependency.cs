/*
 * Describes an outside item that a release relies on: localized name and description, version
 * strings, a cross-reference key and a download URL. Both Newtonsoft.Json and protobuf-net
 * serialize it, and ToString gives a plain-text dump for display.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using ProtoBuf;
using Newtonsoft.Json;

namespace Cyletec.Zarf.v1
{
    [ProtoContract]
    public class ExternalDependency
    {
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(1)]
        public DualText Name { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(2)]
        public DualText Description { get; set; }

        /// <summary>
        /// Required.AllowNull means the key must appear in the JSON but its value may be null.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(3)]
        public StringCollection Version { get; set; }

        //ex "cyletec_1930_Sn2700", standard format
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(4)]
        public string XRefString { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(5)]
        public string Url { get; set; }

        //Some files on FTP have long, opaque local filenames.  In those cases you can override that local filename for
        //user display purposes by specifying this parameter.
        [ProtoMember(6)]
        public string UrlDisplayOverride { get; set; }



        /// <summary>
        /// Name and Description go through GetTextForCurrentUILanguageOrFirst, which returns an
        /// empty string when they are null or empty, so those lines still print. UrlDisplayOverride
        /// and XRefString are not shown.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Name:       ").Append(Name.GetTextForCurrentUILanguageOrFirst()).AppendLine();
            sb.Append("Description:").Append(Description.GetTextForCurrentUILanguageOrFirst()).AppendLine();
            sb.Append("Version    :");
            // The ?. makes a null Version compare as false, so the join is skipped and the line
            // stays blank after its label.
            if (Version?.Count > 0)
                sb.Append(String.Join(@", ", Version.Cast<string>()));
            sb.AppendLine();
            sb.Append("Url        :").Append(Url).AppendLine();

            return sb.ToString();
        }
    }
}
