/*
 * Reads and writes values of type T as XML, and the reader argument to Read is optional.
 */
using System;
using System.Xml;

namespace Cyletec.Mugen.Serializers {
    public interface IMugenSerializer<T>
    {
        T Read(XmlReader reader = null);
        /// <summary>
        /// Instead of returning the value it reads, this hands it to the given callback.
        /// </summary>
        void ReadAndInvokeMethod(XmlReader reader, Action<T> method);
        void Write(XmlWriter writer, T value);
    }
}
