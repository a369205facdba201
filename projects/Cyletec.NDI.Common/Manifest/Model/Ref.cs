/*
 * Reference that holds only the Guid of another manifest entity, written as an attribute.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class Ref
    {
        [ProtoMember(1), XmlAttribute]
        public Guid Id;
    }
}
