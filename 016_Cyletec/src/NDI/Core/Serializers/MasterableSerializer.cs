/*
 * Reads and writes a single Masterable XML element. Read scans forward from the reader's position,
 * skipping non-element nodes, until it reaches the first element, which must be Masterable. It
 * fills a new Masterable from that element's attributes, and any other element throws an
 * XmlException. Write emits RomType as an integer and the dates in the invariant sortable pattern,
 * including End only when it is set.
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
        /// With a null reader, the Masterable is returned with default values.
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
            // Start is always written. The sortable pattern has no fractions or zone, so
            // sub-second precision and the DateTime kind are lost on a round trip.
            writer.WriteAttributeString("Start", value.Start.ToString(CultureInfo.InvariantCulture.DateTimeFormat.SortableDateTimePattern));

            if (value.End != null)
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
            var masterableStarted = false;
            do
            {
                // In a do-while, continue jumps to the Read condition, so non-element nodes are
                // skipped until an element appears or the input ends.
                if (rdr.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                if (rdr.LocalName.ToLower().Equals("masterable") && !masterableStarted)
                {
                    masterableStarted = true;

                    // A Masterable with no attributes ends the loop and keeps its default values.
                    if (!rdr.HasAttributes)
                    {
                        break;
                    }

                    // When this loop finishes, the reader is left on the element's last attribute.
                    while (rdr.MoveToNextAttribute())
                    {
                        SetAttributes(rdr.LocalName, rdr.Value, masterable);
                    }
                    return;
                }

                // The first element that is not Masterable is an error, so no other element may
                // come before it.
                throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<Masterable/>"));
            }
            while (rdr.Read());
        }

        private static void SetAttributes(string attr, string val, Masterable masterable)
        {
            switch (attr.ToLower())
            {
                case "start":
                    // This parses the yyyy-MM-ddTHH:mm:ss form that Write emits.
                    masterable.Start = DateTime.Parse(val);
                    break;
                case "end":
                    // An empty End leaves the value null, just as a missing End attribute does.
                    if (!string.IsNullOrEmpty(val))
                    {
                        masterable.End = DateTime.Parse(val);
                    }
                    break;
                case "romtype":
                    // Write stores the enum as its integer, so this casts it back. int.Parse
                    // throws on text that is not a number.
                    masterable.RomType = (RomType)(int.Parse(val));
                    break;
                default:
                    // An unknown attribute throws, and the error reports it as Masterable/@name.
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "Masterable/@" + attr));
            }
        }
    }
}
