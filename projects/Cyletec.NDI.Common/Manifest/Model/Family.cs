/*
 * Family record: an id, text, a sort order, an Attributes value kept as a plain int, and
 * references to its releases and options. The lists use XmlElement, so each item is written as a
 * repeated child element with no wrapping list element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class Family
    {
        [ProtoMember(1), XmlAttribute]
        public Guid Id;

        [ProtoMember(2), XmlAttribute]
        public string Name;

        [ProtoMember(3), XmlAttribute]
        public string Description;

        [ProtoMember(4), XmlAttribute]
        public int Order;

        [ProtoMember(5), XmlAttribute]
        public int Attributes;

        [ProtoMember(6), XmlElement]
        public List<Ref> ReleaseRef;

        [ProtoMember(7), XmlElement]
        public List<Ref> OptionRef;
    }
}
