/*
 * Serializable record that pairs a referenced id with reason strings, each written as its own
 * Reasons element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class ExcludedRef
    {
        [ProtoMember(1), XmlAttribute]
        public Guid Id;

        [ProtoMember(2), XmlElement]
        public List<string> Reasons;
    }
}
