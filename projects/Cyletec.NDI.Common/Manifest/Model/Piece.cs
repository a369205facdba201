/*
 * File piece: a name, a hash string, a long size and a download URL. Manifest.Serialize prefixes
 * the URL in place with a server prefix.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class Piece
    {
        [ProtoMember(1), XmlAttribute]
        public string Name;

        [ProtoMember(2), XmlAttribute]
        public string Hash;

        [ProtoMember(3), XmlAttribute]
        public long Size;

        [ProtoMember(4), XmlAttribute]
        public string DownloadUrl;
    }
}
