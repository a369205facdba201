/*
 * Round-trips objects through XML text using DataContractSerializer.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;

namespace Cyletec.Mugen
{
    public static class SerializationExtensions
    {
        public static string Serialize<T>(this T obj)
        {
            if(obj == null) throw new ArgumentNullException("obj");

            // The serializer is built from the runtime type, so a derived instance is written with
            // its own contract rather than that of T.
            var serializer = new DataContractSerializer(obj.GetType());
            using (var writer = new StringWriter())
            using (var xw = new XmlTextWriter(writer))
            {
                serializer.WriteObject(xw, obj);
                return writer.ToString();
            }
        }

        public static T Deserialize<T>(this string serialized)
        {
            // Both null and empty input are rejected with ArgumentNullException.
            if (String.IsNullOrEmpty(serialized)) throw new ArgumentNullException("serialized");

            var serializer = new DataContractSerializer(typeof(T));

            using (var reader = new StringReader(serialized))
            using (var xr = new XmlTextReader(reader))
            {
                // Prohibiting DTDs and clearing the resolver makes the reader reject DTDs and
                // stops it from loading external resources while it parses.
                xr.DtdProcessing = DtdProcessing.Prohibit;
                xr.XmlResolver = null;
                return (T)serializer.ReadObject(xr);
            }
        }
    }
}
