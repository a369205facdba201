/*
 * Converts package groups between an XML element and objects, with each subclass supplying only
 * the element tag. Read creates a new group and passes it to SerializerParse. SerializerParse
 * walks the reader node by node, copying the group element's attributes through SetAttributes and
 * collecting FamilyRef, ReleaseRef and Error children into the group's lists. Write goes the other
 * way through SerializerWrite, which emits attributes via WriteOptionalAttribute and then either
 * the errors or the references. Names are matched case-insensitively on read, and unknown ones
 * raise XmlException.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Cyletec.Mugen.Serializers {
    public abstract class PackageGroupSerializer<TPackageGroup, TPackageGroupInterface> :
        IMugenSerializer<TPackageGroupInterface> where TPackageGroup : PackageGroup, TPackageGroupInterface, new() {
        public abstract string ElementTag { get; }

        /// <summary>
        /// SerializerParse uses the reader without a null check, so a positioned reader must be
        /// passed despite the null default.
        /// </summary>
        public TPackageGroupInterface Read(XmlReader reader = null) {
            var packageGroup = new TPackageGroup();
            SerializerParse(reader, packageGroup);
            return packageGroup;
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<TPackageGroupInterface> method) {
            method(Read(reader));
        }

        public void Write(XmlWriter writer, TPackageGroupInterface packageGroup) {
            SerializerWrite(writer, packageGroup as TPackageGroup);
        }

        /// <summary>
        /// Lowercases the name first, so "ID", "Id" and "id" reach the same case. Both description
        /// and gamecode fill Description.
        /// </summary>
        static void SetAttributes(string attr, string val, TPackageGroup packageGroup) {
            var lower = attr.ToLower();
            switch (lower) {
                case "id":
                    Guid id;
                    // An id that is not a GUID must be an integer, which ToPseudoId turns into a
                    // Guid. For example, id="5" goes through Convert.ToInt32 to 5; text that is
                    // neither throws FormatException.
                    if (Guid.TryParse(val, out id)) {
                        packageGroup.Id = id;
                        break;
                    }
                    packageGroup.Id = packageGroup.ToPseudoId(Convert.ToInt32(val));
                    break;
                case "name":
                    packageGroup.Name = val;
                    break;
                case "description":
                case "gamecode":
                    packageGroup.Description = val;
                    break;
                case "icon":
                    packageGroup.Icon = val;
                    break;
                case "expirationdate":
                    DateTime temp;
                    // Only the round-trip "O" format is accepted, which is the format
                    // WriteOptionalAttribute writes. A value in any other format is ignored and
                    // leaves ExpirationDate as it was.
                    if (DateTime.TryParseExact(val, "O", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal,
                        out temp))
                        packageGroup.ExpirationDate = temp;
                    break;
                case "order":
                    // int.Parse throws on a non-numeric order, and Guid.Parse below throws on a
                    // malformed platform id.
                    packageGroup.Order = int.Parse(val);
                    break;
                case "platform":
                    packageGroup.PlatformId = Guid.Parse(val);
                    break;
                default:
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                        "@" + packageGroup + "/" + attr));
            }
        }

        /// <summary>
        /// Skips only null values. DateTimes are written in the "O" format and everything else with
        /// the invariant culture, so numbers read back the same on any machine locale.
        /// </summary>
        static void WriteOptionalAttribute(XmlWriter writer, string name, object value) {
            if (value == null)
                return;
            var text = value is DateTime
                ? ((DateTime)value).ToString("O", CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
            writer.WriteAttributeString(name, text);
        }

        /// <summary>
        /// Attributes go out in a fixed order, then children. When the group has any errors, only
        /// Error elements are written and the FamilyRef and ReleaseRef lists are left out, so such
        /// a group loses its references when written.
        /// </summary>
        public void SerializerWrite(XmlWriter writer, TPackageGroup packageGroup) {
            writer.WriteStartElement(ElementTag);
            WriteOptionalAttribute(writer, "Id", packageGroup.Id);
            WriteOptionalAttribute(writer, "Name", packageGroup.Name);
            WriteOptionalAttribute(writer, "Description", packageGroup.Description);
            WriteOptionalAttribute(writer, "Icon", packageGroup.Icon);
            WriteOptionalAttribute(writer, "ExpirationDate", packageGroup.ExpirationDate);
            WriteOptionalAttribute(writer, "Order", packageGroup.Order);
            WriteOptionalAttribute(writer, "Platform", packageGroup.PlatformId);
            if (packageGroup.Errors.Any()) {
                foreach (var error in packageGroup.Errors) {
                    writer.WriteStartElement("Error");
                    writer.WriteString(error);
                    writer.WriteEndElement();
                }
            } else {
                foreach (var pInfo in packageGroup.FamilyRefs) {
                    writer.WriteStartElement("FamilyRef");
                    writer.WriteAttributeString("Id", pInfo.ToString());
                    writer.WriteEndElement();
                }
                foreach (var pInfo in packageGroup.ReleaseRefs) {
                    writer.WriteStartElement("ReleaseRef");
                    writer.WriteAttributeString("Id", pInfo.ToString());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// The reader must start on or before the group element. The loop ends at the group's end
        /// tag, or right after an empty start tag such as &lt;Bundle Id="..."/&gt;. Nodes that are
        /// neither start nor end elements, such as whitespace, are passed over.
        /// </summary>
        public void SerializerParse(XmlReader rdr, TPackageGroup packageGroup) {
            do {
                if (rdr.NodeType == XmlNodeType.EndElement && rdr.LocalName.ToLower() == ElementTag.ToLower())
                    break;
                if (rdr.NodeType == XmlNodeType.Element) {
                    if (rdr.LocalName.ToLower() == ElementTag.ToLower()) {
                        var isEmptyElement = rdr.IsEmptyElement;
                        if (rdr.HasAttributes) {
                            while (rdr.MoveToNextAttribute()) {
                                // Attributes are walked in place. The continue then calls Read,
                                // which moves from the last attribute on to the next node after
                                // the start tag.
                                SetAttributes(rdr.LocalName, rdr.Value, packageGroup);
                            }
                        }
                        if (isEmptyElement)
                            break;
                        continue;
                    }
                    if (rdr.LocalName.ToLower() == "familyref") {
                        switch (rdr.LocalName.ToLower()) {
                            case "familyref":
                                // Only the first attribute is checked, and it must be Id. A
                                // FamilyRef with no attributes leaves the reader on the element,
                                // whose name is not id, so it throws too.
                                rdr.MoveToNextAttribute();
                                if (rdr.LocalName.ToLower() != "id") {
                                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                                        "FamilyRef/@" + rdr.LocalName));
                                }
                                packageGroup.FamilyRefs.Add(Guid.Parse(rdr.Value));
                                break;
                            default:
                                throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild,
                                    rdr.LocalName, "<FamilyRef/>"));
                        }
                        continue;
                    }
                    if (rdr.LocalName.ToLower() == "releaseref") {
                        switch (rdr.LocalName.ToLower()) {
                            case "releaseref":
                                rdr.MoveToNextAttribute();
                                if (rdr.LocalName.ToLower() != "id") {
                                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                                        "ReleaseRef/@" + rdr.LocalName));
                                }
                                packageGroup.ReleaseRefs.Add(Guid.Parse(rdr.Value));
                                break;
                            default:
                                throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild,
                                    rdr.LocalName, "<ReleaseRef/>"));
                        }
                        continue;
                    }
                    if (rdr.LocalName.ToLower() == "error") {
                        // The Error text is taken from the node after the start tag. The end tag
                        // reached next is not the group's, so the loop carries on.
                        rdr.MoveToContent();
                        rdr.Read();
                        packageGroup.Errors.Add(rdr.Value.ToString());
                        continue;
                    }
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName,
                        "<" + ElementTag + "/>"));
                }
            } while (rdr.Read());
        }
    }
}
