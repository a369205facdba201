/*
 * Time window with a numeric RomType. End is written to XML only when SerializeEnd is set. That
 * flag is protobuf member 4, so it survives a protobuf round trip.
 */
using System;
using ProtoBuf;
using System.Xml.Serialization;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class Masterable
    {
        [ProtoMember(1), XmlAttribute]
        public DateTime Start;

        [ProtoMember(4), XmlIgnore]
        public bool SerializeEnd;

        [ProtoMember(2), XmlAttribute]
        public DateTime End;

        [ProtoMember(3), XmlAttribute]
        public int RomType;

        public bool ShouldSerializeEnd()
        {
            return SerializeEnd;
        }
    }
}
