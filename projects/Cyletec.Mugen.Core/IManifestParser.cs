/*
 * Turns a manifest file or string into an IManifest, and back.
 */
namespace Cyletec.Mugen
{
    public interface IManifestParser
    {
        IManifest ParseFromFile(string file);
        IManifest ParseFromString(string manifestString);

        string Serialize(IManifest manifest);
    }
}
