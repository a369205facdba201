using System;
using System.Xml;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen.Serializers
{
    /// <summary>
    /// Serializes a Platform element: its Guid id, name and icon data.
    /// </summary>
    public class PlatformSerializer : IMugenSerializer<IPlatform>
    {
        #region Read Methods
        /// <summary>
        /// Parses xml and returns IPlatform object.
        /// </summary>
        /// <param name="reader">Xml Reader that contains data.</param>
        /// <returns>IPlatform</returns>
        public IPlatform Read(XmlReader reader = null)
        {
            var returnable = new Platform();
            ParsePlatform(reader, returnable);
            return returnable;
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<IPlatform> method)
        {
            method(Read(reader));
        }
        #endregion

        #region Writing Methods
        /// <summary>
        /// Writes IPlatform to XmlWriter.
        /// </summary>
        /// <param name="writer">Writer to write the elements too..</param>
        /// <param name="platform">IPlatform to write.</param>
        public void Write(XmlWriter writer, IPlatform platform)
        {
            writer.WriteStartElement("Platform");
            writer.WriteAttributeString("Id", platform.Id.ToString());
            writer.WriteAttributeString("Name", platform.Name.ToString());
            writer.WriteAttributeString("Icon", platform.Icon);
            writer.WriteAttributeString("IconMimeType", platform.IconMimeType);
            writer.WriteEndElement();
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Parses the Platform object from XML.
        /// </summary>
        /// <param name="rdr">The <see cref="XmlReader"/> from which to load and parse.</param>
        /// <param name="instance">The <see cref="Platform"/> object to copy the data to.</param>
        private static void ParsePlatform(XmlReader rdr, Platform instance)
        {
            // With no reader, Read returns a default Platform.
            if(rdr == null) return;

            bool becameStarted = false;
            do
            {
                if(rdr.NodeType != XmlNodeType.Element) continue;

                // Only the first Platform element is accepted. A different first element throws.
                if(rdr.LocalName.Equals("platform", StringComparison.OrdinalIgnoreCase) && !becameStarted)
                {
                    becameStarted = true;
                    // Parsing stops at the start tag, so child nodes of Platform are never
                    // consumed.
                    if(!rdr.HasAttributes) break;

                    while(rdr.MoveToNextAttribute())
                    {
                        SetPlatformAttributes(rdr.LocalName, rdr.Value, instance);
                    }
                    break;
                }
                else
                {
                    throw new XmlException(String.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<Platform/>"));
                }
            } while(rdr.Read());
        }

        /// <summary>
        /// Converts XML attributes for Platform.
        /// </summary>
        /// <param name="attr">Attribute Name</param>
        /// <param name="val">Attribute Value</param>
        /// <param name="platform">Instance to set the attr on.</param>
        private static void SetPlatformAttributes(string attr, string val, Platform platform)
        {
            switch(attr.ToLowerInvariant())
            {
                case "id":
                    // Guid.Parse throws on a malformed or empty Id. Unlike the Piece size, that
                    // exception is not wrapped with the attribute path.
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
                    // Only id, name, icon and iconmimetype are allowed, compared
                    // case-insensitively. Anything else throws.
                    throw new XmlException(String.Format(Localization.ManifestParser_UnrecognizedAttribute, "Platform/@" + attr));
            }
        }
        #endregion
    }
}
