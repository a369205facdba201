/*
 * Release record: identity and version text, install and uninstall commands, references to
 * platforms, regions, compatible and add-on releases, dependency groups, download pieces, exit
 * codes, locales and masterable windows. protobuf-net reads the fields by member number and
 * XmlSerializer reads them by attribute. The member numbers must stay unchanged for existing
 * protobuf data to decode. Optional text and lists are dropped from the XML through the
 * ShouldSerialize methods below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

namespace Cyletec.NDI.Common.Manifest.Model
{
    [ProtoContract, Serializable]
    public class Release
    {
        [ProtoMember(1), XmlAttribute]
        public Guid Id;

        [ProtoMember(2), XmlAttribute]
        public int PackagingFormat;

        [ProtoMember(3), XmlAttribute]
        public string Name;

        [ProtoMember(4), XmlAttribute]
        public string Description;

        [ProtoMember(5), XmlAttribute]
        public string Version;

        [ProtoMember(6), XmlAttribute]
        public int DeepestPathLength;

        [ProtoMember(7), XmlAttribute]
        public string InstallDir;

        [ProtoMember(8), XmlAttribute]
        public string InstallCommand;

        [ProtoMember(9), XmlAttribute]
        public string UnInstallCommand;

        /// <summary>
        /// Kept as a string rather than a bool, so whatever text is set is written unchanged.
        /// </summary>
        [ProtoMember(10), XmlAttribute]
        public string CancelAllowed;

        [ProtoMember(11), XmlAttribute]
        public int Order;

        [ProtoMember(12), XmlAttribute]
        public int Attributes;
        
        [ProtoMember(13), XmlElement]
        public List<Ref> PlatformRef;

        /// <summary>
        /// Unlike the other lists, XmlArrayItem makes this one Compatibility element that wraps
        /// ReleaseRef children. ShouldSerializeCompatibility omits the wrapper when the list is
        /// null or empty.
        /// </summary>
        [ProtoMember(14), XmlArrayItem("ReleaseRef")]
        public List<Ref> Compatibility;

        [ProtoMember(15), XmlElement]
        public List<Dependency> InstallerDependency;

        [ProtoMember(16), XmlElement]
        public List<Dependency> RuntimeDependency;

        [ProtoMember(17), XmlElement]
        public List<Piece> Piece;

        [ProtoMember(18), XmlElement]
        public List<ExitCode> ExitCode;

        [ProtoMember(19), XmlElement]
        public List<Ref> RegionRef;

        [ProtoMember(20), XmlElement]
        public List<string> Locale;

        /// <summary>
        /// Manifest.Serialize sets this, but it is not written to XML, and none of the
        /// ShouldSerialize methods here read it.
        /// </summary>
        [ProtoMember(21), XmlIgnore]
        public int SchemaVersion;

        [ProtoMember(22), XmlAttribute]
        public int ServerVersion;

        [ProtoMember(23), XmlElement]
        public List<Ref> AddOnToRef;

        [ProtoMember(24), XmlAttribute]
        public string Qualifier;

        [ProtoMember(25), XmlAttribute]
        public string EULA;

        [ProtoMember(26), XmlElement]
        public List<Masterable> Masterable;

        [ProtoMember(27), XmlAttribute]
        public string MasterableNote;

        public bool ShouldSerializeInstallCommand()
        {
            return InstallCommand != null;
        }

        public bool ShouldSerializeUnInstallCommand()
        {
            return UnInstallCommand != null;
        }

        public bool ShouldSerializeCompatibility()
        {
            return Compatibility != null && Compatibility.Any();
        }

        public bool ShouldSerializeEULA()
        {
            return EULA != null;
        }

        public bool ShouldSerializeMasterable()
        {
            return Masterable != null;
        }

        public bool ShouldSerializeMasterableNote()
        {
            return MasterableNote != null;
        }
    }
}
