using Cyletec.Mugen.Serializers;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Supplies XML serializers by type, a recorder serializer for a given file name, and a release
    /// serializer.
    /// </summary>
    public interface ISerializerFactory
    {
        IMugenSerializer<T> GetSerializer<T>();
        IRecorderSerializer GetRecorderSerializer(string fileName);
        IMugenSerializer<IRelease> GetReleaseSerializer();
    }
}
