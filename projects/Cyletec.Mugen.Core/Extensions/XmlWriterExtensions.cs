/*
 * Writes one empty ReleaseRef element, with the package GUID in its default hyphenated form as the
 * Id attribute, for each id into the writer's current element. A null sequence writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Cyletec.Mugen.Extensions
{
    public static class XmlWriterExtensions
    {
        public static void WriteReleaseRefs(this XmlWriter writer, IEnumerable<Guid> packageIds)
        {
            if (packageIds != null)
            {
                foreach (Guid packageId in packageIds)
                {
                    writer.WriteStartElement("ReleaseRef");
                    writer.WriteAttributeString("Id", packageId.ToString());
                    writer.WriteEndElement();
                }
            }
        }
    }
}
