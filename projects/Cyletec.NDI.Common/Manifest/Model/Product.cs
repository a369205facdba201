/*
 * Product record keyed by a string Id rather than a Guid. It holds a game code, family and release
 * references, and error strings, each written as a repeated Error element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class Product
    {
        [ProtoMember(1), XmlAttribute]
        public String Id;

        [ProtoMember(2), XmlAttribute]
        public String Name;

        [ProtoMember(3), XmlAttribute]
        public String GameCode;

        [ProtoMember(4), XmlElement]
        public List<Ref> FamilyRef;

        [ProtoMember(5), XmlElement]
        public List<Ref> ReleaseRef;

        [ProtoMember(6), XmlElement]
        public List<String> Error;
    }
}
