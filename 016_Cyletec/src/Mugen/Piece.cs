/*
 * Describes one file by URL, name, byte length and SHA1 string. The second constructor sets these
 * four, defaulting size to 0 and hash to null, and leaves ServerVersion unset.
 */
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    public class Piece : IFile
    {
        public Piece()
        {
        }

        public Piece(string url, string file, long size = 0, string hash = null)
        {
            Url = url;
            FileName = file;
            Length = size;
            SHA1 = hash;
        }

        public string Url { get; set; }
        public string FileName { get; set; }
        public long Length { get; set; }
        public string SHA1 { get; set; }
        public string ServerVersion { get; set; }
    }
}
