/*
 * Region record with an id and a name, both written as XML attributes.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class Region
    {
        [ProtoMember(1), XmlAttribute]
        public Guid Id;

        [ProtoMember(2), XmlAttribute]
        public string Name;
    }
}
