/*
 * Converts IMasterable values to and from a single Masterable XML element whose RomType, Start and
 * End attributes carry the fields. Read creates a Masterable and has ParseMasterable find the
 * first element, which must be named Masterable in any letter case, and pass each attribute to
 * SetAttributes. Write emits RomType as its integer value and dates in the invariant sortable
 * pattern, and omits End when it has none.
 */
using System;
using System.Globalization;
using System.Xml;
using Cyletec.Mugen;
using Cyletec.Mugen.Serializers;
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Core.Models;

namespace Cyletec.NDI.Core.Serializers
{
    public class MasterableSerializer : IMugenSerializer<IMasterable>
    {
        /// <summary>
        /// A null reader yields a Masterable with default fields. After a read the reader stays on
        /// the element's attributes and is not moved past the element.
        /// </summary>
        public IMasterable Read(XmlReader reader = null)
        {
            var masterable = new Masterable();
            ParseMasterable(reader, masterable);
            return masterable;
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<IMasterable> method)
        {
            method(Read(reader));
        }

        public void Write(XmlWriter writer, IMasterable value)
        {
            writer.WriteStartElement("Masterable");
            writer.WriteAttributeString("RomType", ((int)value.RomType).ToString());
            writer.WriteAttributeString("Start", value.Start.ToString(CultureInfo.InvariantCulture.DateTimeFormat.SortableDateTimePattern));
            if (value.End.HasValue)
            {
                writer.WriteAttributeString("End", value.End.Value.ToString(CultureInfo.InvariantCulture.DateTimeFormat.SortableDateTimePattern));
            }
            writer.WriteEndElement();
        }

        private void ParseMasterable(XmlReader rdr, Masterable masterable)
        {
            if (rdr == null)
            {
                return;
            }

            bool parsedMasterableElement = false;
            // Non-element nodes are skipped, and the first element decides the outcome: a
            // Masterable element ends parsing, anything else throws. A Masterable element with no
            // attributes keeps all defaults.
            do
            {
                var localName = rdr.LocalName;
                if (rdr.NodeType == XmlNodeType.Element)
                {
                    if (localName.Equals("masterable", StringComparison.OrdinalIgnoreCase) &&
                        !parsedMasterableElement)
                    {
                        parsedMasterableElement = true;
                        if (rdr.HasAttributes)
                        {
                            while (rdr.MoveToNextAttribute())
                            {
                                SetAttributes(rdr.LocalName, rdr.Value, masterable);
                            }
                            return;
                        }
                        break;
                    }
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<Masterable/>"));
                }
            } while (rdr.Read());
        }

        /// <summary>
        /// Attribute names match case-insensitively; any other attribute aborts the read with an
        /// XmlException.
        /// </summary>
        private static void SetAttributes(string attr, string val, Masterable masterable)
        {
            switch (attr.ToLowerInvariant())
            {
                case "start":
                    // DateTime.Parse reads with the current culture, while Write emits the
                    // culture-independent yyyy-MM-ddTHH:mm:ss form.
                    masterable.Start = DateTime.Parse(val);
                    break;
                case "end":
                    // An empty End attribute leaves End null, which means an open window.
                    if (!string.IsNullOrEmpty(val))
                    {
                        masterable.End = DateTime.Parse(val);
                    }
                    break;
                case "romtype":
                    // int.Parse throws on non-numeric text, and any integer is cast to RomType
                    // even when the enum does not define it.
                    masterable.RomType = (RomType)int.Parse(val);
                    break;
                default:
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "Masterable/@" + attr));
            }
        }
    }
}
