/*
 * Declares XML serializers: one reads or writes whole values of T, the other reads single elements
 * into an existing parent and writes its content.
 */
using Cyletec.Mugen.Serializers;
using Cyletec.NDI.Common.Models;
using System;
using System.Xml;

namespace Cyletec.Mugen.Serializers
{
    public interface IMugenSerializer<T>
    {
        T Read(XmlReader reader = null);
        void ReadAndInvokeMethod(XmlReader reader, Action<T> method);
        void Write(XmlWriter writer, T value);
    }

    /// <summary>
    /// The in modifier makes T contravariant, so a serializer for a base type can be used where a
    /// derived parent type is expected.
    /// </summary>
    public interface IAddInSerializer<in T>
    {
        bool ReadElement(XmlReader reader, T parent);
        void WriteAllContent(XmlWriter writer, T parent);
    }
}
