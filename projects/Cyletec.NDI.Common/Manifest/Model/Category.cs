/*
 * Category record with an id, name, optional description and its option list. Description is left
 * out of the XML when null, through the ShouldSerialize naming convention.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class Category
    {
        [ProtoMember(1), XmlAttribute]
        public Guid Id;

        [ProtoMember(2), XmlAttribute]
        public string Name;

        [ProtoMember(3), XmlAttribute]
        public string Description;

        [ProtoMember(4), XmlElement]
        public List<Option> Option;

        public bool ShouldSerializeDescription()
        {
            return Description != null;
        }
    }
}
