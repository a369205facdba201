/*
 * Writes one empty ReleaseRef element per package id, with the Guid in an Id attribute. A null
 * sequence writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;

namespace Cyletec.Mugen.Extensions
{
    public static class XmlWriterExtensions
    {
        public static void WriteReleaseRefs(this XmlWriter writer, IEnumerable<Guid> packageIds)
        {
            if (packageIds != null)
            {
                foreach (var id in packageIds)
                {
                    writer.WriteStartElement("ReleaseRef");
                    writer.WriteAttributeString("Id", id.ToString());
                    writer.WriteEndElement();
                }
            }
        }
    }
}
