/*
 * Downloadable file described by a URL, a name, a length and a SHA-1 hash string.
 */
namespace Cyletec.NDI.Common.Models
{
    public interface IFile
    {
        string Url { get; }
        string FileName { get; }
        long Length { get; }
        string SHA1 { get; }
    }
}
