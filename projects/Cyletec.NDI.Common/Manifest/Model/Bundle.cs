/*
 * Bundle record written by both protobuf-net and XmlSerializer: an id, text fields, an optional
 * expiration date, family and release references, and a sort order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class Bundle
    {
        [ProtoMember(1), XmlAttribute]
        public Guid Id;

        [ProtoMember(2), XmlAttribute]
        public string Name;

        [ProtoMember(3), XmlAttribute]
        public string Description;

        [ProtoMember(4), XmlAttribute]
        public string Icon;

        /// <summary>
        /// XmlSerializer cannot write a nullable value as an attribute, so XML uses
        /// ExpirationDateSerialized while protobuf keeps this field.
        /// </summary>
        [ProtoMember(5)]
        [XmlIgnore]
        public DateTime? ExpirationDate;

        [XmlAttribute("ExpirationDate")]
        public DateTime ExpirationDateSerialized
        {
            get { return ExpirationDate.HasValue ? ExpirationDate.Value : DateTime.MaxValue; }
            set { ExpirationDate = value; }
        }

        /// <summary>
        /// XmlSerializer calls this by naming convention, so a null date writes no attribute and
        /// MaxValue is never emitted.
        /// </summary>
        public bool ShouldSerializeExpirationDateSerialized()
        {
            return ExpirationDate.HasValue;
        }

        [ProtoMember(6), XmlElement]
        public List<Ref> FamilyRef;

        [ProtoMember(7), XmlElement]
        public List<Ref> ReleaseRef;

        [ProtoMember(8), XmlAttribute]
        public int Order;
    }
}
