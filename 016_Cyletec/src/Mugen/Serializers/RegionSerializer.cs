namespace Cyletec.Mugen.Serializers
{
    using System;
    using System.Xml;

    /// <summary>
    /// The serializer for the <see cref="Region"/> class.
    /// </summary>
    public class RegionSerializer : IMugenSerializer<Region>
    {
        /// <summary>
        /// Parses a Region from XML.
        /// </summary>
        /// <param name="reader">
        /// The XML reader.
        /// </param>
        /// <returns>
        /// The <see cref="Region"/>.
        /// </returns>
        public Region Read(XmlReader reader = null)
        {
            // A null reader returns a Region with default values.
            var region = new Region();
            ParseRegion(reader, region);
            return region;
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<Region> method)
        {
            method.Invoke(this.Read(reader));
        }

        /// <summary>
        /// Writes a Region to XML.
        /// </summary>
        /// <param name="writer">
        /// The XML writer.
        /// </param>
        /// <param name="region">
        /// The region to write.
        /// </param>
        public void Write(XmlWriter writer, Region region)
        {
            // start region element
            writer.WriteStartElement("Region");

            // write attributes
            writer.WriteAttributeString("Id", region.Id.ToString());
            // Name and Description are always written, even when empty.
            writer.WriteAttributeString("Name", region.Name);
            writer.WriteAttributeString("Description", region.Description);

            // end region
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the Region from the XML.
        /// </summary>
        /// <param name="rdr">
        /// The XML reader.
        /// </param>
        /// <param name="instance">
        /// The <see cref="Region"/> to write to.
        /// </param>
        /// <exception cref="XmlException">
        /// Thrown when an unrecognized element is encountered.
        /// </exception>
        private static void ParseRegion(XmlReader rdr, Region instance)
        {
            if (rdr == null)
            {
                return;
            }

            var isInRegion = false;

            do
            {
                if (rdr.NodeType == XmlNodeType.Element)
                {
                    if (rdr.LocalName.ToLower() == "region" && !isInRegion)
                    {
                        isInRegion = true;

                        if (!rdr.HasAttributes)
                        {
                            // A Region with no attributes keeps its defaults.
                            break;
                        }

                        while (rdr.MoveToNextAttribute())
                        {
                            SetRegionAttributes(rdr.LocalName, rdr.Value, instance);
                        }

                        // The reader is left on the last attribute, and the caller's next Read
                        // moves past the element.
                        return;
                    }
                    else
                    {
                        throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<Region/>"));
                    }
                }
            } 
            while (rdr.Read());
        }
        
        /// <summary>
        /// Parses a <see cref="Region"/>'s attributes from XML.
        /// </summary>
        /// <param name="attr">
        /// The name of the attribute in XML.
        /// </param>
        /// <param name="val">
        /// The value of the attribute in XML.
        /// </param>
        /// <param name="region">
        /// The <see cref="Region"/> to write to.
        /// </param>
        /// <exception cref="XmlException">
        /// Thrown when an unrecognized element is encountered.
        /// </exception>
        private static void SetRegionAttributes(string attr, string val, Region region)
        {
            switch (attr.ToLower())
            {
                case "id":
                    // A malformed Id throws FormatException.
                    region.Id = Guid.Parse(val);
                    break;
                case "name":
                    region.Name = val;
                    break;
                case "description":
                    region.Description = val;
                    break;
                default:
                    // Any attribute other than Id, Name or Description fails the parse.
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "Region/@" + attr));
            }
        }
    }
}
