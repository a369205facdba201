using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Extensions responsible for dealing with various serialization providers within this solution.
    /// </summary>
    public static class SerializationExtensions
    {
        /// <summary>
        /// Serializes a specified object instance into its XML equivalent using the DataContract framework serializer from WCF
        /// </summary>
        /// <param name="obj">The object to serialize</param>
        /// <returns>The XML representation representation of the object</returns>
        public static string Serialize<T>(this T obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // Uses the runtime type, so a derived instance is written with its own contract rather
            // than T's.
            var s = new DataContractSerializer(obj.GetType());

            using (var writer = new StringWriter())
            using (var xmlWriter = new XmlTextWriter(writer))
            {
                s.WriteObject(xmlWriter, obj);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Deserializes an object from an XML stream.
        /// </summary>
        /// <param name="serialized">The serialized XML representation of the object</param>
        /// <returns>The deserialized object</returns>
        public static T Deserialize<T>(this string serialized)
        {
            // An empty string is rejected along with null, both as ArgumentNullException.
            if (string.IsNullOrEmpty(serialized))
                throw new ArgumentNullException("serialized");

            var s = new DataContractSerializer(typeof(T));

            using (var reader = new StringReader(serialized))
            using (var xmlReader = new XmlTextReader(reader))
            {
                // DTDs and external resolution are turned off so the input cannot pull in external
                // entities.
                xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                xmlReader.XmlResolver = null;
                return (T)s.ReadObject(xmlReader);
            }
        }
    }
}
