/*
 * Reads and writes a Family element, also accepted under the name PackageGroup. Each read builds a
 * new Family around the injected application context and fills it in ParsePackageGroup. During the
 * walk, attributes are only collected, while ReleaseRef, PackageRef and OptionRef children add
 * Guids to the family. The collected attributes are applied after the walk, once every reference
 * child has been added. Write emits the attributes first, then the release references and the
 * OptionRef elements.
 */
namespace Cyletec.Mugen.Serializers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using Extensions;
    using Cyletec.NDI.Utilities.Extensions;

    /// <summary>
    /// The serializer for the <see cref="IFamily" /> class.
    /// </summary>
    public class FamilySerializer : IMugenSerializer<IFamily>
    {
        /// <summary>
        /// Used as the written tag and as one of the two names matched when reading.
        /// </summary>
        public const string FamilyElementName = "Family";

        /// <summary>
        /// Passed to every Family this serializer creates.
        /// </summary>
        private readonly IApplicationContext _applicationContext;

        public FamilySerializer(IApplicationContext applicationContext)
        {
            _applicationContext = applicationContext;
        }

        /// <summary>
        /// Parses the package group.
        /// </summary>
        /// <param name="reader">The reader to read data from.</param>
        public IFamily Read(XmlReader reader = null)
        {
            // With a null reader the new Family is returned without any parsing.
            var family = new Family(_applicationContext);
            Read(reader, family);
            return family;
        }

        private void Read(XmlReader reader, Family family)
        {
            ParsePackageGroup(reader, family);
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<IFamily> method)
        {
            method.Invoke(this.Read(reader));
        }

        /// <summary>
        /// Writes the family to the manifest.xml file
        /// </summary>
        /// <param name="writer">The Xml Writer</param>
        /// <param name="family">The IFamily to serialize</param>
        public void Write(XmlWriter writer, IFamily family)
        {
            // Start Family Element.
            writer.WriteStartElement(FamilyElementName);
            
            // Write Portion
            writer.WriteAttributeString("Order", family.Order.ToString());
            // Order, ServerVersion, Name, Id and Attributes are always written, while Description
            // is written only when it is not null.
            writer.WriteAttributeString("ServerVersion", family.ServerVersion.ToString());
            writer.WriteAttributeString("Name", family.Name);
            writer.WriteAttributeString("Id", family.Id.ToString());
            writer.WriteAttributeString("Attributes", ((int)family.Attributes).ToString());

            //Optionals  
            if (family.Description != null)
                writer.WriteAttributeString("Description", family.Description.ToString());
            // References are written after all attributes, as XmlWriter requires.
            writer.WriteReleaseRefs(family.ReleaseRefs);
            foreach (var guid in family.OptionRefs)
            {
                writer.WriteStartElement("OptionRef");
                writer.WriteAttributeString("Id", guid.ToString());
                writer.WriteEndElement();
            }
            // End Family.
            writer.WriteEndElement();
        }

        private static void ParsePackageGroup(XmlReader rdr, Family instance)
        {
            if(rdr == null)
            {
                return;
            }
            // our Family boolean
            bool isInFamilyElement = false;
            // Holds attributes until the walk ends. Keys are the exact local names, so a later
            // write to the same key keeps the last value.
            Dictionary<string, string> attributes = new Dictionary<string, string>();

            do
            {
                // Since we already Moved to the Family Element, a check for end of NodeType
                // should suffice.
                if (rdr.NodeType == XmlNodeType.EndElement &&
                    (rdr.LocalName.Equals(FamilyElementName, StringComparison.InvariantCultureIgnoreCase) ||
                     rdr.LocalName.Equals("PackageGroup", StringComparison.InvariantCultureIgnoreCase)))
                {
                    // Stops on the Family or PackageGroup end tag, leaving the reader there for
                    // the caller.
                    break;
                }

                if (rdr.NodeType == XmlNodeType.Element)
                {
                    // if state is false, it should be a Family Element.
                    if ((
                        rdr.LocalName.Equals(FamilyElementName, StringComparison.InvariantCultureIgnoreCase) ||
                        rdr.LocalName.Equals("PackageGroup", StringComparison.InvariantCultureIgnoreCase)
                        ) && !isInFamilyElement)
                    {

                        // the beginning of a Family Element, set our state.
                        isInFamilyElement = true;
                        // Read before moving to the attributes, since it is meaningful only on the
                        // element node.
                        var isEmpty = rdr.IsEmptyElement;
                        // pick off the attributes
                        if (rdr.HasAttributes)
                        {
                            while (rdr.MoveToNextAttribute())
                            {
                                // Attributes can be set in any order.
                                attributes[rdr.LocalName] = rdr.Value;
                            }
                        }
                        // A self-closing Family has no end tag; the break keeps the walk from
                        // running into sibling elements.
                        if(isEmpty) break;
                    }
                    else
                    {
                        // Elements met before the Family start tag are rejected. Inside the
                        // family, children other than ReleaseRef, PackageRef and OptionRef are
                        // skipped without error.
                        if (!isInFamilyElement)
                        {
                            throw new XmlException(
                                string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName,
                                    "<Family/>"));
                        }
                        // Parsing Family's Children.

                        if (rdr.LocalName.ToLower().Equals("releaseref") ||
                            rdr.LocalName.ToLower().Equals("packageref"))
                        {
                            // Only the first attribute is checked, and it must be named Id in any
                            // letter case. With no attributes the reader stays on the element,
                            // whose own name fails the check; for example, a bare ReleaseRef
                            // reports ReleaseRef/@ReleaseRef.
                            rdr.MoveToNextAttribute();
                            if (rdr.LocalName.ToLower() != "id")
                            {
                                throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                                    "ReleaseRef/@" + rdr.LocalName));
                            }

                            // A malformed Guid throws FormatException here without wrapping.
                            instance.AddPackageRef(new Guid(rdr.Value));
                        }
                        else if (rdr.LocalName.ToLower().Equals("optionref"))
                        {
                            rdr.MoveToNextAttribute();
                            if (rdr.LocalName.ToLower() != "id")
                            {
                                throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                                    "OptionRef/@" + rdr.LocalName));
                            }

                            // Parsed with Guid.Parse, which throws on malformed text.
                            instance.OptionRefs.Add(Guid.Parse(rdr.Value));
                        }
                    }
                }
            } while (rdr.Read());
            // Applied after the walk, so attribute handling such as the platform case runs after
            // every reference child has been added to the instance.
            foreach (var keyValuePair in attributes)
            {
                SetPackageGroupAttr(keyValuePair.Key, keyValuePair.Value, instance);
            }
        }

        /// <summary>
        /// Matches names case-insensitively; any unlisted attribute throws an XmlException naming
        /// its Family path.
        /// </summary>
        private static void SetPackageGroupAttr(string attr, string val, Family instance)
        {
            switch (attr.ToLower())
            {
                case "id":
                    try
                    {
                        instance.Id = new Guid(val);
                    }
                    catch (Exception e)
                    {
                        throw new FormatException(
                            string.Format(
                                Localization.ManifestParser_FormatError,
                                "Guid",
                                val,
                                "Family/@" + attr),
                            e);
                    }

                    break;
                case "name":
                    // Remove both HTML tags and any dual languages because one off releases
                    // can have dual language strings while other don't.
                    instance.Name = val.GetSingleLanguageStringFromDualDualLanguage().RemoveHTMLTags();
                    break;
                case "description":
                    instance.Description = val;
                    break;
                case "serverversion":
                    // Unlike Id, a bad value here throws straight from Convert.ToInt32 without
                    // wrapping.
                    instance.ServerVersion = Convert.ToInt32(val);
                    break;
                case "order":
                    instance.Order = int.Parse(val);
                    break;
                case "platform":
                    // Adds the platform Guid to every release the family currently holds. A family
                    // with no releases ignores the attribute, and a malformed Guid throws only
                    // when the first release is reached.
                    instance.Releases.ForEach(r => r.PlatformRefs.Add(new Guid(val)));

                    break;
                case "attributes":
                    // The integer is cast directly, so values with no named FamilyAttributes
                    // member are kept as they are.
                    instance.Attributes = (NDI.Common.Models.FamilyAttributes)int.Parse(val);
                    break;
                default:
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "Family/@" + attr));
            }
        }
    }
}
