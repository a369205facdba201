using System;
using System.Xml;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen.Serializers
{
    /// <summary>
    /// Serializes a Region element: its Guid id, name and description.
    /// </summary>
    public class RegionSerializer : IMugenSerializer<Region>
    {
        #region Read Methods
        /// <summary>
        /// Parses xml and returns Region object.
        /// </summary>
        /// <param name="reader">Xml Reader that contains data.</param>
        /// <returns>Region</returns>
        public Region Read(XmlReader reader = null)
        {
            var returnable = new Region();
            ParseRegion(reader, returnable);
            return returnable;
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<Region> method)
        {
            method(Read(reader));
        }
        #endregion

        #region Writing Methods
        /// <summary>
        /// Writes Region to XmlWriter.
        /// </summary>
        /// <param name="writer">Writer to write the elements too..</param>
        /// <param name="region">Region to write.</param>
        public void Write(XmlWriter writer, Region region)
        {
            writer.WriteStartElement("Region");
            writer.WriteAttributeString("Id", region.Id.ToString());
            writer.WriteAttributeString("Name", region.Name);
            writer.WriteAttributeString("Description", region.Description);
            writer.WriteEndElement();
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Parses the Region object from XML.
        /// </summary>
        /// <param name="rdr">The <see cref="XmlReader"/> from which to load and parse.</param>
        /// <param name="instance">The <see cref="Region"/> object to copy the data to.</param>
        private static void ParseRegion(XmlReader rdr, Region instance)
        {
            // With no reader, Read returns a default Region.
            if(rdr == null) return;

            bool becameStarted = false;
            do
            {
                if(rdr.NodeType != XmlNodeType.Element) continue;

                // Only the first Region element is accepted. Any other first element throws below.
                if(rdr.LocalName.Equals("region", StringComparison.OrdinalIgnoreCase) && !becameStarted)
                {
                    becameStarted = true;
                    // Parsing stops at the start tag, so children of Region are never read.
                    if(!rdr.HasAttributes) break;

                    while(rdr.MoveToNextAttribute())
                    {
                        SetRegionAttributes(rdr.LocalName, rdr.Value, instance);
                    }
                    break;
                }
                else
                {
                    throw new XmlException(String.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<Region/>"));
                }
            } while(rdr.Read());
        }

        /// <summary>
        /// Converts XML attributes for Region.
        /// </summary>
        /// <param name="attr">Attribute Name</param>
        /// <param name="val">Attribute Value</param>
        /// <param name="region">Instance to set the attr on.</param>
        private static void SetRegionAttributes(string attr, string val, Region region)
        {
            switch(attr.ToLowerInvariant())
            {
                case "id":
                    // A malformed Id throws straight from Guid.Parse, without the attribute path.
                    region.Id = Guid.Parse(val);
                    break;
                case "name":
                    region.Name = val;
                    break;
                case "description":
                    region.Description = val;
                    break;
                default:
                    // Only id, name and description are allowed, compared case-insensitively.
                    throw new XmlException(String.Format(Localization.ManifestParser_UnrecognizedAttribute, "Region/@" + attr));
            }
        }
        #endregion
    }
}
