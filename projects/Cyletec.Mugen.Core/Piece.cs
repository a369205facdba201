/*
 * Plain data record implementing IFile for one file: URL, file name, length and SHA1 hash text.
 * The convenience constructor defaults the length to 0 and the hash to null; ServerVersion is set
 * only through its property.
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
            this.Url = url;
            this.FileName = file;
            this.Length = size;
            this.SHA1 = hash;
        }

        public string Url
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }

        public long Length
        {
            get;
            set;
        }

        public string SHA1
        {
            get;
            set;
        }

        public string ServerVersion
        {
            get;
            set;
        }
    }
}
