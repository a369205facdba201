/*
 * Reads one Piece element's attributes into a Piece object and writes a Piece element back out.
 * Read creates a fresh Piece and passes it with the reader to ParsePiece. ParsePiece advances the
 * reader to the first element named piece, hands each attribute to SetPieceAttr, then stops. With
 * a null reader, Read returns an empty Piece. Write emits four attributes; ServerVersion, which
 * SetPieceAttr accepts, is not written.
 */
using System;
using System.Xml;
using Cyletec.TORRALIX.Common.Models;

namespace Cyletec.Mugen.Serializers
{
    public class PieceSerializer : IMugenSerializer<IFile>
    {
        public IFile Read(XmlReader reader = null)
        {
            Piece piece = new Piece();
            return ParsePiece(reader, piece);
        }

        public void ReadAndInvokeMethod(XmlReader reader, Action<IFile> method)
        {
            method(Read(reader));
        }

        public void Write(XmlWriter writer, IFile piece)
        {
            writer.WriteStartElement("Piece");
            writer.WriteAttributeString("DownloadUrl", piece.Url);
            writer.WriteAttributeString("Name", piece.FileName);
            writer.WriteAttributeString("Size", piece.Length.ToString());
            writer.WriteAttributeString("Hash", piece.SHA1);
            writer.WriteEndElement();
        }

        static IFile ParsePiece(XmlReader rdr, Piece instance)
        {
            if (rdr == null)
                return instance;

            bool seenItem = false;
            do
            {
                // The name is lowercased before comparing, so "Piece" and "PIECE" both match, and
                // non-element nodes such as whitespace are passed over by Read.
                if (rdr.NodeType == XmlNodeType.Element && rdr.LocalName.ToLower() == "piece" && !seenItem)
                {
                    seenItem = true;

                    // A piece with no attributes keeps the Piece defaults.
                    if (!rdr.HasAttributes)
                        break;

                    // Once this loop ends, the reader sits on the last attribute, not on the
                    // element.
                    while (rdr.MoveToNextAttribute())
                    {
                        SetPieceAttr(rdr.LocalName, rdr.Value, instance);
                    }

                    break;
                }
                else if (rdr.NodeType == XmlNodeType.Element)
                {
                    // Any other element met before the piece element aborts the parse.
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedChild, rdr.LocalName, "<Piece/>"));
                }
            } while (rdr.Read());

            return instance;
        }

        static void SetPieceAttr(string attr, string val, Piece instance)
        {
            // Attribute names match case-insensitively, and an unknown attribute throws, so each
            // new manifest attribute needs a case here.
            switch (attr.ToLower())
            {
                case "downloadurl":
                    instance.Url = val;
                    break;
                case "serverversion":
                    try {
                        instance.ServerVersion = val;
                    } catch (Exception e) {
                        throw new FormatException(string.Format(Localization
                            .ManifestParser_FormatError, "Guid", val, "Piece/@" + attr), e);
                    }
                        break;
                case "name":
                    instance.FileName = val;
                    break;
                case "size":
                    try {
                        // A value such as "12a" fails to parse and is rethrown as XmlException,
                        // while the other cases wrap failures in FormatException.
                        instance.Length = Int64.Parse(val);
                    } catch (Exception e) {
                        throw new XmlException(string.Format(Localization.ManifestParser_FormatError, "long", val, "Piece/@" + attr), e);
                    }
                        break;
                case "hash":
                    try {
                        instance.SHA1 = val;
                    } catch (Exception e) {
                        throw new FormatException(string.Format(Localization.ManifestParser_FormatError, "hex string", val, "Piece/@" + attr), e);
                    }
                        break;
                default:
                    throw new XmlException(string.Format(Localization.ManifestParser_UnrecognizedAttribute, "Piece/@" + attr));
            }
        }
    }
}
