namespace Cyletec.Mugen.Serializers
{
    using System;
    using System.Xml;

    /// <summary>
    /// OptionSerializer class, handles serializing and parsing an <see cref="Option"/> instance.
    /// </summary>
    public class OptionSerializer : IMugenSerializer<IOption>
    {
        /// <summary>
        /// Parses an Option from the xml.
        /// </summary>
        /// <param name="reader">The xml reader.</param>
        /// <returns>The parsed Option.</returns>
        public IOption Read(XmlReader reader = null)
        {
            // A null reader returns an Option with default values.
            var option = new Option();
            ParseOption(reader, option);
            return option;
        }

        /// <summary>
        /// Parses the Option from the xml and invokes the specified method with the created instance as the argument.
        /// </summary>
        /// <param name="reader">The xml reader.</param>
        /// <param name="method">The method to be invoked with the created instance.</param>
        public void ReadAndInvokeMethod(XmlReader reader, Action<IOption> method)
        {
            method.Invoke(this.Read(reader));
        }

        /// <summary>
        /// Writes the Option to the xml file.
        /// </summary>
        /// <param name="writer">The xml writer.</param>
        /// <param name="option">The Option to serialize.</param>
        public void Write(XmlWriter writer, IOption option)
        {
            // Start Option Element.
            writer.WriteStartElement("Option");

            // Attributes.
            writer.WriteAttributeString("Id", option.Id.ToString());
            writer.WriteAttributeString("Name", option.Name);

            // Optional attributes are omitted when null or empty, so reading them back leaves
            // those properties at their defaults.
            if (!string.IsNullOrEmpty(option.Description))
            {
                writer.WriteAttributeString("Description", option.Description);
            }

            if (!string.IsNullOrEmpty(option.Icon))
            {
                writer.WriteAttributeString("Icon", option.Icon);
            }

            if (!string.IsNullOrEmpty(option.IconMimeType))
            {
                writer.WriteAttributeString("IconMimeType", option.IconMimeType);
            }

            writer.WriteAttributeString("Order", option.Order.ToString());

            // Close Option
            writer.WriteEndElement();
        }

        /// <summary>
        /// Only the attributes of the first Option start tag are read, and child nodes are never
        /// visited. Any other element reached first, including nested content, throws.
        /// </summary>
        private void ParseOption(XmlReader rdr, Option option)
        {
            if (rdr == null)
            {
                return;
            }

            var isInOption = false;

            do
            {
                #region Node Parsing.
                
                if (rdr.NodeType == XmlNodeType.Element)
                {
                    if (rdr.LocalName.ToLower() == "option" && !isInOption)
                    {
                        isInOption = true;

                        if (!rdr.HasAttributes)
                        {
                            // An Option with no attributes keeps its defaults.
                            break;
                        }

                        while (rdr.MoveToNextAttribute())
                        {
                            SetAttributes(rdr.LocalName, rdr.Value, option);
                        }

                        // The reader is left on the last attribute, and the caller's next Read
                        // moves past the element.
                        return;
                    }
                    else
                    {
                        throw new XmlException(
                            string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<Option/>"));
                    }
                }
                
                #endregion
            }
            while (rdr.Read());
        }

        private static void SetAttributes(string attr, string val, Option option)
        {
            switch (attr.ToLower())
            {
                case "id":
                    // A malformed Id throws FormatException, and a non-numeric Order throws
                    // FormatException or OverflowException.
                    option.Id = Guid.Parse(val);
                    break;
                case "name":
                    option.Name = val;
                    break;
                case "description":
                    option.Description = val;
                    break;
                case "icon":
                    option.Icon = val;
                    break;
                case "iconmimetype":
                    option.IconMimeType = val;
                    break;
                case "order":
                    option.Order = int.Parse(val);
                    break;
                default:
                    // An unknown attribute fails the parse.
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "Option/@" + attr));
            }
        }
    }
}
