/*
 * Root manifest that gathers releases, families, platforms, categories, regions, bundles and
 * products, along with telemetry settings and a tag. Serialize stamps a schema version onto the
 * manifest, every release and every category option, then writes XML. The ShouldSerialize methods
 * here and in Option read that version to drop fields the older versions lack. A version of 0
 * writes every gated field.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using ProtoBuf;
using System.Linq;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class Manifest
    {
        public const int LatestSchemaVersion = 11;

        [ProtoMember(1), XmlAttribute]
        public int SchemaVersion = LatestSchemaVersion;

        [ProtoMember(2), XmlElement]
        public List<Release> Release;

        [ProtoMember(3), XmlElement]
        public List<Family> Family;

        [ProtoMember(4), XmlElement]
        public List<Platform> Platform;

        [ProtoMember(5), XmlElement]
        public List<Category> Category;

        [ProtoMember(6), XmlElement]
        public List<Region> Region;

        [ProtoMember(7), XmlAttribute]
        public string TelemetrySettings;

        [ProtoMember(8), XmlAttribute]
        public string TelemetrySettingsIV;

        [ProtoMember(9), XmlAttribute]
        public string Tag { get; set; }

        [ProtoMember(10), XmlElement]
        public List<Bundle> Bundle;

        [ProtoMember(11), XmlElement]
        public List<Product> Product;

        /// <summary>
        /// Example: at version 7 both telemetry attributes are written because 7 &gt;= 6, but Tag,
        /// Bundle and Product are not, since 7 is below 8 and below 11.
        /// </summary>
        public bool ShouldSerializeTelemetrySettings()
        {
            return SchemaVersion >= 6 || SchemaVersion == 0;
        }

        public bool ShouldSerializeTelemetrySettingsIV()
        {
            return SchemaVersion >= 6 || SchemaVersion == 0;
        }

        public bool ShouldSerializeTag()
        {
            return SchemaVersion >= 8 || SchemaVersion == 0;
        }

        public bool ShouldSerializeBundle()
        {
            return SchemaVersion >= LatestSchemaVersion || SchemaVersion == 0;
        }

        public bool ShouldSerializeProduct()
        {
            return SchemaVersion >= LatestSchemaVersion || SchemaVersion == 0;
        }

        /// <summary>
        /// Changes this instance in place: the prefix is prepended to each piece's DownloadUrl, so
        /// a second call prepends it again. Release and Category must be non-null because both are
        /// enumerated without checks. A null Piece or Option list is skipped.
        /// </summary>
        public string Serialize(string serverUrlPrefix = "", int schemaVersion = LatestSchemaVersion)
        {
            SchemaVersion = schemaVersion;

            foreach (var release in Release)
            {
                release.SchemaVersion = schemaVersion;
                if (release.Piece != null)
                {
                    foreach (var piece in release.Piece)
                    {
                        piece.DownloadUrl = serverUrlPrefix + piece.DownloadUrl;
                    }
                }
            }

            //add in the schema version for the options
            foreach (var option in Category.Where(c => c.Option != null).SelectMany(c => c.Option))
            {
                option.SchemaVersion = schemaVersion;
            }

            return this.SerializeAsXml(true);
        }
    }
}
