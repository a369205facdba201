/*
 * Serializable pairing of a numeric process exit code with whether that code counts as success.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class ExitCode
    {
        [ProtoMember(1), XmlAttribute]
        public int Value;

        [ProtoMember(2), XmlAttribute]
        public bool Success;
    }
}
