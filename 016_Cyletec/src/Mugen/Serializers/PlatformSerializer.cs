/*
 * Reads one Platform element's attributes into a Platform object and writes a Platform element
 * back out. ParsePlatform moves the reader to the first element named platform, passes each
 * attribute to SetPlatformAttributes, and returns. With a null reader, Read returns a default
 * Platform. Write calls ToString on Name, so it needs a non-null Name.
 */
using System;
using System.Xml;

namespace Cyletec.Mugen.Serializers
{
    public class PlatformSerializer : IMugenSerializer<IPlatform>
    {
        public IPlatform Read(XmlReader reader = null)
        {
            Platform platform = new Platform();
            ParsePlatform(reader, platform);
            return platform;
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<IPlatform> method)
        {
            method(Read(reader));
        }

        public void Write(XmlWriter writer, IPlatform platform)
        {
            writer.WriteStartElement("Platform");
            writer.WriteAttributeString("Id", platform.Id.ToString());
            writer.WriteAttributeString("Name", platform.Name.ToString());
            writer.WriteAttributeString("Icon", platform.Icon);
            writer.WriteAttributeString("IconMimeType", platform.IconMimeType);
            writer.WriteEndElement();
        }

        static void ParsePlatform(XmlReader rdr, Platform instance)
        {
            if (rdr == null)
                return;

            bool seenItem = false;
            do
            {
                // The lowercase comparison lets any casing of "platform" match, and seenItem
                // limits the parse to the first such element.
                if (rdr.NodeType == XmlNodeType.Element && rdr.LocalName.ToLower() == "platform" && !seenItem)
                {
                    seenItem = true;

                    // With no attributes, the platform keeps its default values.
                    if (!rdr.HasAttributes)
                        break;

                    while (rdr.MoveToNextAttribute())
                    {
                        SetPlatformAttributes(rdr.LocalName, rdr.Value, instance);
                    }

                    break;
                }
                else if (rdr.NodeType == XmlNodeType.Element)
                {
                    // An unexpected element ahead of the platform element is reported with its
                    // name and the expected "<Platform/>".
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, 
                                                         rdr.LocalName, 
                                                         "<Platform/>"));
                }
            } while (rdr.Read());
        }

        static void SetPlatformAttributes(string attr, string val, Platform platform)
        {
            switch (attr.ToLower())
            {
                case "id":
                    // Guid.Parse is not wrapped, so a malformed Id surfaces as the FormatException
                    // from Guid.Parse itself.
                    platform.Id = Guid.Parse(val);
                    break;
                case "name":
                    platform.Name = val;
                    break;
                case "icon":
                    platform.Icon = val;
                    break;
                case "iconmimetype":
                    platform.IconMimeType = val;
                    break;
                default:
                    // Any attribute other than these four throws, for example a "Description"
                    // attribute.
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, 
                                                         "Platform/@" + attr));
            }
        }
    }
}
