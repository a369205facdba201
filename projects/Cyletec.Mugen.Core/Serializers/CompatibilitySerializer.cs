/*
 * Reads and writes a Compatibility element as a Dependency object that holds package references.
 * ParseDependency takes the first Compatibility start tag and checks its attributes with
 * SetDependencyAttr. It then adds the Id of each PackageRef or ReleaseRef child to the instance.
 * Writing emits only the references, through the WriteReleaseRefs extension.
 */
using System;
using System.Xml;
using Cyletec.Mugen.Extensions;

namespace Cyletec.Mugen.Serializers {
    public class CompatibilitySerializer : IMugenSerializer<ICompatibility> {
        public ICompatibility Read(XmlReader reader = null) {
            // A Dependency is built here too, and a null reader returns it with no references.
            var compatibility = new Dependency();
            ParseDependency(reader, compatibility);
            return compatibility;
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<ICompatibility> method) {
            method(Read(reader));
        }

        public void Write(XmlWriter writer, ICompatibility compatibility) {
            writer.WriteStartElement("Compatibility");
            writer.WriteReleaseRefs(compatibility.PackageRefs);
            writer.WriteEndElement();
        }

        static void ParseDependency(XmlReader rdr, Dependency instance) {
            if (rdr == null) return;
            var isCompatibilityTag = false;
            do {
                // The loop stops at the first end tag of any name. A ref written as <ReleaseRef
                // Id="..."></ReleaseRef> therefore ends parsing at its own end tag, and later refs
                // are not read; self-closing refs do not stop it.
                if (rdr.NodeType == XmlNodeType.EndElement)
                    break;
                if (rdr.NodeType == XmlNodeType.Element) {
                    // The flag lets only the first Compatibility tag open the block. A nested
                    // second one falls through to the unrecognized-child error.
                    if (rdr.LocalName.ToLower() == "compatibility" && !isCompatibilityTag) {
                        isCompatibilityTag = true;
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
                        rdr.MoveToNextAttribute();
                        if (rdr.LocalName.ToLower() != "id") {
                            throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                                "ReleaseRef/@" + rdr.LocalName));
                        }
                        // new Guid throws FormatException when the Id text is not a GUID.
                        var guid = new Guid(rdr.Value);
                        instance.AddPackage(guid);
                        continue;
                    }
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName,
                        "<Compatibility/>"));
                }
            } while (rdr.Read());
        }
        static void SetDependencyAttr(string attr, string val, Dependency instance) {
            var lower = attr.ToLower();
            // Type is checked against five accepted values but not stored, so all of them parse
            // the same. Any other attribute or value throws.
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
                            string.Format("{0}/@Type={1}", "Compatibility", val)));
                }
            } else {
                throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                    string.Format("{0}/{1}", "Compatibility", attr)));
            }
        }
    }
}
