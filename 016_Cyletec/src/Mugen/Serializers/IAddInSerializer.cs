/*
 * Lets add-ins read and write extra XML content for a parent of type T.
 */
using System.Xml;

namespace Cyletec.Mugen.Serializers {
    /// <summary>
    /// Because T is declared with in, a serializer for a base type also accepts derived parents.
    /// </summary>
    public interface IAddInSerializer<in T> {
        bool ReadElement(XmlReader reader, T parent);
        void WriteAllContent(XmlWriter writer, T parent);
    }
}
