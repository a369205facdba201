/*
 * Reads and writes an ExitCode element whose Value and Success attributes become the exit code's
 * Code and IsSuccess. Parsing copies the attributes of the first ExitCode tag and stops there, and
 * Write always emits both.
 */
using System;
using System.Xml;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities.Extensions;

namespace Cyletec.Mugen.Serializers {
    public class ExitCodeSerializer : IMugenSerializer<IExitCode> {
        public IExitCode Read(XmlReader reader = null) {
            var exitCode = new ExitCode();
            return ParseExitCode(reader, exitCode);
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<IExitCode> method) {
            method(Read(reader));
        }

        public void Write(XmlWriter writer, IExitCode exitCode) {
            writer.WriteStartElement("ExitCode");
            writer.WriteAttributeString("Value", exitCode.Code.ToString());
            writer.WriteAttributeString("Success", exitCode.IsSuccess.ToString());
            writer.WriteEndElement();
        }

        static IExitCode ParseExitCode(XmlReader rdr, ExitCode instance) {
            // A null reader returns the new instance untouched.
            if (rdr == null)
                return instance;
            var isExitCodeTag = false;
            do {
                if (rdr.NodeType == XmlNodeType.Element) {
                    if (rdr.LocalName.ToLower() == "exitcode" && !isExitCodeTag) {
                        isExitCodeTag = true;
                        // The loop ends after the attributes, leaving the reader on the last
                        // attribute or the element. Any element met before the ExitCode tag
                        // throws.
                        if (!rdr.HasAttributes) break;
                        while (rdr.MoveToNextAttribute()) {
                            SetExitCodeAttr(rdr.LocalName, rdr.Value, instance);
                        }
                        break;
                    }
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName,
                        "<ExitCode/>"));
                }
            } while (rdr.Read());
            return instance;
        }

        static void SetExitCodeAttr(string attr, string val, ExitCode instance) {
            switch (attr.ToLower()) {
                case "value":
                    // Convert.ToInt32 throws FormatException on non-numeric text and
                    // OverflowException outside the int range, for example Value="3000000000".
                    instance.Code = Convert.ToInt32(val);
                    break;
                case "success":
                    // Success is converted through AsBool, and any other attribute name throws
                    // XmlException.
                    instance.IsSuccess = val.AsBool();
                    break;
                default:
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute,
                        "ExitCode/@" + attr));
            }
        }
    }
}
