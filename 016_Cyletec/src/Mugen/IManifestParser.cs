/*
 * Declares parsing a manifest from a file path or a string, and serializing one back to text.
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
