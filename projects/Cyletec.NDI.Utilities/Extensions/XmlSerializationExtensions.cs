/*
 * Serializes an object to XML with XmlSerializer, either into a caller's stream with a chosen
 * encoding and declaration setting, or into a string without a declaration. Both paths build the
 * serializer from the static type T and register an empty prefix and namespace, so the default xsi
 * and xsd declarations are left off the root element.
 */
namespace Cyletec.NDI.Utilities.Extensions
{
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    public static class XmlSerializationExtensions
    {
        public static void SerializeAsXml<T>(this T obj, Encoding encoding, bool indent, bool omitXmlDeclaration, Stream targetStream)
        {
            var xmlSrlrz = new XmlSerializer(typeof(T));
            var ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);

            var settings = new XmlWriterSettings
            {
                Encoding = encoding,
                Indent = indent,
                OmitXmlDeclaration = omitXmlDeclaration,
                ConformanceLevel = ConformanceLevel.Document,
                CloseOutput = false,
            };

            // CloseOutput is false, so disposing the writer flushes it but leaves targetStream
            // open for the caller.
            using (var xmlWriter = XmlWriter.Create(targetStream, settings))
            {
                xmlSrlrz.Serialize(xmlWriter, obj, ns);
            }
        }

        public static string SerializeAsXml<T>(this T obj, bool indent)
        {
            var xmlBuilder = new StringBuilder();

            var sw = new StringWriter(xmlBuilder);
            var xmlSrlrz = new XmlSerializer(typeof(T));

            var ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);

            var settings = new XmlWriterSettings
            {
                Indent = indent,
                OmitXmlDeclaration = true,
                ConformanceLevel = ConformanceLevel.Document,
                CloseOutput = true,
            };

            using (var xmlWriter = XmlWriter.Create(sw, settings))
            {
                xmlSrlrz.Serialize(xmlWriter, obj, ns);
            }

            // The writer closed the StringWriter, but its StringBuilder still holds the text, so
            // ToString returns the document.
            return sw.ToString();
        }
    }
}
