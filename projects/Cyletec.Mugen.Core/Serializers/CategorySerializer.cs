/*
 * Converts categories to and from a Category element. Its Id, Name and optional Description
 * attributes describe the category, and its Option children become the category's options. Read
 * fills a new Category through ParseCategory and SetAttributes, while MugenXmlDataParser reads and
 * writes the option elements themselves.
 */
using System;
using System.Xml;

namespace Cyletec.Mugen.Serializers {
    public class CategorySerializer : IMugenSerializer<ICategory> {
        public ICategory Read(XmlReader reader = null) {
            var category = new Category();
            ParseCategory(reader, category);
            return category;
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<ICategory> method) {
            method(Read(reader));
        }
        public void Write(XmlWriter writer, ICategory category) {
            writer.WriteStartElement("Category");
            writer.WriteAttributeString("Id", category.Id.ToString());
            writer.WriteAttributeString("Name", category.Name);
            // Description is omitted when null or empty, while Id and Name are always written.
            if (!string.IsNullOrEmpty(category.Description)) {
                writer.WriteAttributeString("Description", category.Description);
            }

            foreach (var option in category.Options) {
                MugenXmlDataParser.Write(writer, option);
            }

            writer.WriteEndElement();
        }

        void ParseCategory(XmlReader rdr, Category category) {
            // Stops at the Category end tag or right after an empty Category start tag, and skips
            // nodes that are not elements.
            do {
                if (rdr.NodeType == XmlNodeType.EndElement && rdr.LocalName.ToLower() == "category")
                    break;
                if (rdr.NodeType == XmlNodeType.Element) {
                    if (rdr.LocalName.ToLower() == "category") {
                        var isEmptyElement = rdr.IsEmptyElement;
                        if (rdr.HasAttributes) {
                            while (rdr.MoveToNextAttribute()) {
                                SetAttributes(rdr.LocalName, rdr.Value, category);
                            }
                        }
                        if (isEmptyElement)
                            break;
                        continue;
                    }

                    switch (rdr.LocalName.ToLower()) {
                        case "option": {
                                // The parsed option is cast to Option so that its Category can
                                // point back to this category before the option is added.
                                var option = MugenXmlDataParser.Read<IOption>(rdr) as Option;
                                option.Category = category;
                                category.Options.Add(option);
                                break;
                            }
                        default:
                            // Any child other than Option is rejected.
                            throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild,
                                rdr.LocalName, "<Category/>"));
                    }
                }
            } while (rdr.Read());
        }

        /// <summary>
        /// A malformed Id makes Guid.Parse throw FormatException, and any attribute name other than
        /// the three throws XmlException.
        /// </summary>
        static void SetAttributes(string attr, string val, Category category) {
            switch (attr.ToLower()) {
                case "id":
                    category.Id = Guid.Parse(val);
                    break;
                case "name":
                    category.Name = val;
                    break;
                case "description":
                    category.Description = val;
                    break;
                default:
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                        "Category/@" + attr));
            }
        }
    }
}
