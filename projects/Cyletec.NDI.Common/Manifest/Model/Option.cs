/*
 * Category option whose optional text and icon attributes are dropped from the XML when null.
 * SchemaVersion is never written to XML; Manifest.Serialize sets it so that ShouldSerializeOrder
 * drops Order for any version below 8 other than 0.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class Option
    {
        [ProtoMember(1), XmlAttribute]
        public Guid Id;

        [ProtoMember(2), XmlAttribute]
        public string Name;

        [ProtoMember(3), XmlAttribute]
        public string Description;

        [ProtoMember(4), XmlAttribute]
        public string Icon;

        [ProtoMember(5), XmlAttribute]
        public string IconMimeType;

        [ProtoMember(6), XmlIgnore]
        public int SchemaVersion;
        
        [ProtoMember(7), XmlAttribute]
        public int Order;
        
        public bool ShouldSerializeDescription()
        {
            return Description != null;
        }

        public bool ShouldSerializeIcon()
        {
            return Icon != null;
        }

        public bool ShouldSerializeIconMimeType()
        {
            return IconMimeType != null;
        }

        public bool ShouldSerializeOrder()
        {
            return SchemaVersion >= 8 || SchemaVersion == 0;
        }
    }
}
