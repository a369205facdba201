/*
 * Reads and writes one file piece as a single Piece XML element that carries all of its data in
 * attributes. Read creates an empty Piece and hands it to ParsePiece. ParsePiece skips non-element
 * nodes and requires the first element to be named piece, in any casing. It then passes each
 * attribute to SetPieceAttr, which maps the name to a property and throws on any name it does not
 * know. Write emits the DownloadUrl, Name, Size and Hash attributes in that order.
 */
using System;
using System.Xml;
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Utilities;

namespace Cyletec.Mugen.Serializers
{
    public class PieceSerializer: IMugenSerializer<IFile>
    {
        #region Read Methods
        /// <summary>
        /// Parses xml and returns Piece object.
        /// </summary>
        /// <param name="reader">Xml Reader that contains data.</param>
        /// <returns>Piece</returns>
        public IFile Read(XmlReader reader = null)
        {
            var returnable = new Piece();
            // A null reader makes ParsePiece return at once, so the caller gets a Piece with
            // default values.
            return ParsePiece(reader, returnable);
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<IFile> method)
        {
            method(Read(reader));
        }
        #endregion

        #region Writing Methods
        /// <summary>
        /// Writes Piece to XmlWriter.
        /// </summary>
        /// <param name="writer">Writer to write the elements too..</param>
        /// <param name="piece">Piece to write.</param>
        public void Write(XmlWriter writer, IFile piece)
        {
            writer.WriteStartElement("Piece");
            writer.WriteAttributeString("DownloadUrl", piece.Url);
            writer.WriteAttributeString("Name", piece.FileName);
            writer.WriteAttributeString("Size", piece.Length.ToString());
            writer.WriteAttributeString("Hash", piece.SHA1);
            writer.WriteEndElement();
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Parses the Piece object from XML.
        /// </summary>
        /// <param name="rdr">The <see cref="XmlReader"/> from which to load and parse.</param>
        /// <param name="instance">The <see cref="Piece"/> object to copy the data to.</param>
        /// <returns>The same instance.</returns>
        private static IFile ParsePiece(XmlReader rdr, Piece instance)
        {
            if(rdr == null) return instance;

            bool becameStarted = false;
            do
            {
                // Whitespace, comments and the XML declaration are skipped here, and the loop's
                // Read call moves on to the next node.
                if(rdr.NodeType != XmlNodeType.Element) continue;

                if(rdr.LocalName.Equals("piece", StringComparison.OrdinalIgnoreCase) && !becameStarted)
                {
                    becameStarted = true;
                    // A Piece without attributes ends parsing with the reader left on the element
                    // itself.
                    if(!rdr.HasAttributes) break;

                    // When no attribute is left, MoveToNextAttribute leaves the reader on the last
                    // attribute, so the caller's next Read moves past this element.
                    while(rdr.MoveToNextAttribute())
                    {
                        SetPieceAttr(rdr.LocalName, rdr.Value, instance);
                    }
                    break;
                }
                else
                {
                    // Any first element other than piece, such as a Platform element, is rejected
                    // with its name and the expected <Piece/> in the message.
                    throw new XmlException(String.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<Piece/>"));
                }
            } while(rdr.Read());

            return instance;
        }

        /// <summary>
        /// Converts XML attributes for Piece.
        /// </summary>
        /// <param name="attr">Attribute Name</param>
        /// <param name="val">Attribute Value</param>
        /// <param name="instance">Instance to set the attr on.</param>
        private static void SetPieceAttr(string attr, string val, Piece instance)
        {
            // Names are lowercased first, so "DownloadUrl", "downloadurl" and "DOWNLOADURL" all
            // reach the same case.
            switch(attr.ToLowerInvariant())
            {
                case "downloadurl":
                    instance.Url = val;
                    return;
                case "serverversion":
                    try
                    {
                        instance.ServerVersion = val;
                    }
                    catch(Exception ex)
                    {
                        throw new FormatException(String.Format(Localization.ManifestParser_FormatError, "Guid", val, "Piece/@" + attr), ex);
                    }
                    break;
                case "name":
                    instance.FileName = val;
                    return;
                case "size":
                    try
                    {
                        // For example, "1048576" gives 1048576. A non-numeric value or one outside
                        // the long range throws, and the throw is rethrown as an XmlException that
                        // keeps the parse error as its inner exception.
                        instance.Length = Int64.Parse(val);
                    }
                    catch(Exception ex)
                    {
                        throw new XmlException(String.Format(Localization.ManifestParser_FormatError, "long", val, "Piece/@" + attr), ex);
                    }
                    break;
                case "hash":
                    try
                    {
                        instance.SHA1 = val;
                    }
                    catch(Exception ex)
                    {
                        throw new FormatException(String.Format(Localization.ManifestParser_FormatError, "hex string", val, "Piece/@" + attr), ex);
                    }
                    break;
                default:
                    // Any extra attribute fails the whole piece rather than being ignored.
                    throw new XmlException(String.Format(Localization.ManifestParser_UnrecognizedAttribute, "Piece/@" + attr));
            }
        }
        #endregion
    }
}
