/*
 * Reads and writes dependency elements as Dependency objects that hold package references. The
 * first Dependency, InstallerDependency or RuntimeDependency start tag opens the block, and
 * SetDependencyAttr checks its Type attribute. Each PackageRef or ReleaseRef child adds its Id.
 * Writing emits the references through WriteReleaseRefs under a chosen element name.
 */
using System;
using System.Xml;
using Cyletec.Mugen.Extensions;

namespace Cyletec.Mugen.Serializers {
    public class DependencySerializer : IMugenSerializer<IDependency> {
        public IDependency Read(XmlReader reader = null) {
            var dependency = new Dependency();
            return ParseDependency(reader, dependency);
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<IDependency> method) {
            method(Read(reader));
        }

        public void Write(XmlWriter writer, IDependency dependency) {
            Write(writer, dependency, "Dependency");
        }

        /// <summary>
        /// The element name is a parameter, so the references can be written under any of the names
        /// the parser accepts. The two-argument Write passes "Dependency".
        /// </summary>
        public void Write(XmlWriter writer, IDependency dependency, string nodeName) {
            writer.WriteStartElement(nodeName);
            writer.WriteReleaseRefs(dependency.PackageRefs);
            writer.WriteEndElement();
        }

        static IDependency ParseDependency(XmlReader rdr, Dependency instance) {
            // A null reader gives back the empty instance rather than null.
            if (rdr == null) return instance;
            var isDependencyTag = false;
            do {
                // End tags of ref elements are skipped, so refs with separate end tags are read as
                // well as self-closing ones. The first other end tag, normally the dependency's
                // own, stops the loop.
                if (rdr.NodeType == XmlNodeType.EndElement && rdr.LocalName.ToLower() != "packageref" &&
                    rdr.LocalName.ToLower() != "releaseref")
                    break;
                if (rdr.NodeType == XmlNodeType.Element) {
                    // Only the first matching tag opens the block; a later one is treated as an
                    // unknown child.
                    if ((rdr.LocalName.ToLower() == "dependency" || rdr.LocalName.ToLower() == "installerdependency" ||
                        rdr.LocalName.ToLower() == "runtimedependency") && !isDependencyTag) {
                        isDependencyTag = true;
                        var isEmptyElement = rdr.IsEmptyElement;
                        if (rdr.HasAttributes) {
                            while (rdr.MoveToNextAttribute()) {
                                SetDependencyAttr(rdr.LocalName, rdr.Value, instance);
                            }
                        }
                        if (isEmptyElement)
                            break;
                        continue;
                    }
                    if (rdr.LocalName.ToLower() == "packageref" || rdr.LocalName.ToLower() == "releaseref") {
                        // Only the first attribute is checked and it must be Id. new Guid below
                        // throws FormatException on malformed text.
                        rdr.MoveToNextAttribute();
                        if (rdr.LocalName.ToLower() != "id") {
                            throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                                "ReleaseRef/@" + rdr.LocalName));
                        }
                        var guid = new Guid(rdr.Value);
                        instance.AddPackage(guid);
                        continue;
                    }
                    // The message names InstallerDependency whichever of the three tags opened the
                    // block.
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName,
                        "<InstallerDependency/>"));
                }
            } while (rdr.Read());
            return instance;
        }
        static void SetDependencyAttr(string attr, string val, Dependency instance) {
            var lower = attr.ToLower();
            // The Type value must be one of five accepted names but is otherwise discarded. Any
            // other attribute throws.
            if (lower == "type") {
                lower = val.ToLower();
                switch (lower) {
                    case "requireddependency":
                    case "required":
                    case "cyletecrecommended":
                    case "recommended":
                    case "optional":
                        break;
                    default:
                        throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedValue,
                            string.Format("{0}/@Type={1}", "InstallerDependency", val)));
                }
            } else {
                throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                    string.Format("{0}/{1}", "InstallerDependency", attr)));
            }
        }
    }
}
