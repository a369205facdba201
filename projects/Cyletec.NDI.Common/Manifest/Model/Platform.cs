/*
 * Platform record with an id, a name and optional icon data. Icon and IconMimeType are each
 * dropped from the XML when null, independently, so either one can be written without the other.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class Platform
    {
        [ProtoMember(1), XmlAttribute]
        public Guid Id;

        [ProtoMember(2), XmlAttribute]
        public string Name;

        [ProtoMember(3), XmlAttribute]
        public string Icon;

        [ProtoMember(4), XmlAttribute]
        public string IconMimeType;

        public bool ShouldSerializeIcon()
        {
            return Icon != null;
        }

        public bool ShouldSerializeIconMimeType()
        {
            return IconMimeType != null;
        }
    }
}
