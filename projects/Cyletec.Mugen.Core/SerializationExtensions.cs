using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace Cyletec.Mugen
{
    public static class SerializationExtensions
    {
        /// <summary>
        /// Uses the runtime type, not T, so a derived object serializes with its own contract. Null
        /// throws.
        /// </summary>
        public static string Serialize<T>(this T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            var serializer = new DataContractSerializer(obj.GetType());
            using (var writer = new StringWriter())
            using (var stm = new XmlTextWriter(writer))
            {
                serializer.WriteObject(stm, obj);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Serializes the object to the target stream such that the XML written to the stream
        /// does not have a namespace on the root element.
        /// </summary>
        /// <typeparam name="T">the type of the object being serialized</typeparam>
        /// <param name="obj">the object to be serialized</param>
        /// <param name="targetStream">the stream to which the resulting serialized XML should be written</param>
        public static void SerializeAsXml<T>(this T obj, Encoding encoding, bool indent, bool omitXmlDeclaration, Stream targetStream)
        {
            // Uses typeof(T), so a derived instance passed as a base T needs the derived type
            // known to the serializer.
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            System.Xml.Serialization.XmlSerializerNamespaces xmlNameSpace = new System.Xml.Serialization.XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace stops the xsi and xsd declarations on
            // the root.
            xmlNameSpace.Add(String.Empty, String.Empty);

            XmlWriterSettings xwSettings = new XmlWriterSettings
            {
                Encoding = encoding,
                Indent = indent,
                OmitXmlDeclaration = omitXmlDeclaration,
                ConformanceLevel = ConformanceLevel.Document,
                // CloseOutput is left false so that the target stream stays open
                // and holds the resulting XML document for further processing.
                CloseOutput = false
            };
            using (XmlWriter xmlwriter = XmlWriter.Create(targetStream, xwSettings))
            {
                serializer.Serialize(xmlwriter, obj, xmlNameSpace);
            }
        }

        public static string SerializeAsXml<T>(this T obj, bool indent)
        {
            StringWriter output = new StringWriter();
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            System.Xml.Serialization.XmlSerializerNamespaces xmlns = new System.Xml.Serialization.XmlSerializerNamespaces();
            xmlns.Add(String.Empty, String.Empty);

            XmlWriterSettings xws = new XmlWriterSettings
            {
                Indent = indent,
                OmitXmlDeclaration = true,
                ConformanceLevel = ConformanceLevel.Document,
                CloseOutput = true
            };
            // CloseOutput closes the StringWriter, but its text stays readable through ToString.
            using (XmlWriter xw = XmlWriter.Create(output, xws))
            {
                serializer.Serialize(xw, obj, xmlns);
            }
            return output.ToString();
        }



        public static T Deserialize<T>(this string serialized)
        {
            // Null or empty input throws before parsing.
            if (string.IsNullOrEmpty(serialized))
            {
                throw new ArgumentNullException("serialized");
            }

            var serializer = new DataContractSerializer(typeof(T));
            using (var reader = new StringReader(serialized))
            using (var stm = new XmlTextReader(reader))
            {
                // DTDs are refused and no resolver is set, so external entities and documents are
                // never fetched.
                stm.DtdProcessing = DtdProcessing.Prohibit;
                stm.XmlResolver = null;
                return (T)serializer.ReadObject(stm);
            }
        }

    }
}
