/*
 * Reads and writes a DefaultEnvironment element carrying two GUID attributes, PlatformId and
 * EnvironmentId. Parsing copies the attributes of the first DefaultEnvironment tag and stops, and
 * Write always emits both.
 */
using System;
using System.Xml;

namespace Cyletec.Mugen.Serializers {
    public class DefaultEnvironmentSerializer : IMugenSerializer<DefaultEnvironment> {
        public DefaultEnvironment Read(XmlReader reader = null) {
            var defaultEnvironment = new DefaultEnvironment();
            ParseDefaultEnvironment(reader, defaultEnvironment);
            return defaultEnvironment;
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<DefaultEnvironment> method) {
            method(Read(reader));
        }

        public void Write(XmlWriter writer, DefaultEnvironment defaultEnvironment) {
            writer.WriteStartElement("DefaultEnvironment");
            writer.WriteAttributeString("PlatformId", defaultEnvironment.PlatformId.ToString());
            writer.WriteAttributeString("EnvironmentId", defaultEnvironment.EnvironmentId.ToString());
            writer.WriteEndElement();
        }

        static void ParseDefaultEnvironment(XmlReader rdr, DefaultEnvironment instance) {
            // A null reader yields an instance with no attributes applied.
            if (rdr == null)
                return;
            var isDefaultEnvironmentTag = false;
            do {
                if (rdr.NodeType == XmlNodeType.Element) {
                    if (rdr.LocalName.ToLower() == "defaultenvironment" && !isDefaultEnvironmentTag) {
                        isDefaultEnvironmentTag = true;
                        // The loop breaks right after the attributes. This leaves the reader on
                        // the last attribute or the element, so child nodes and the end tag are
                        // not consumed here.
                        if (!rdr.HasAttributes) break;
                        while (rdr.MoveToNextAttribute()) {
                            SetDefaultEnvironmentAttributes(rdr.LocalName, rdr.Value, instance);
                        }
                        break;
                    }
                    // Any other element reached before the DefaultEnvironment tag throws, naming
                    // that element.
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName,
                        "<DefaultEnvironment/>"));
                }
            } while (rdr.Read());
        }
        static void SetDefaultEnvironmentAttributes(string attr, string val, DefaultEnvironment defaultEnvironment) {
            // Both ids go through Guid.Parse, which throws FormatException on malformed text. A
            // missing attribute leaves that property as it was.
            switch (attr.ToLower()) {
                case "platformid":
                    defaultEnvironment.PlatformId = Guid.Parse(val);
                    break;
                case "environmentid":
                    defaultEnvironment.EnvironmentId = Guid.Parse(val);
                    break;
                default:
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                        "DefaultEnvironment/@" + attr));
            }
        }
    }
}
