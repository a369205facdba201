/*
 * Serializable wrapper around release references, written as repeated ReleaseRef elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class Dependency
    {
        [ProtoMember(1), XmlElement]
        public List<Ref> ReleaseRef;
    }
}
