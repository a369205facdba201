using System;
using System.Text;
using Newtonsoft.Json;
using ProtoBuf;

namespace Cyletec.Zarf.v1
{
    /// <summary>
    /// One file entry made of its relative filename and its "sha1.size" signature. Instances sort
    /// by filename, then by signature.
    /// </summary>
    [ProtoContract]
    public class FileInventory : IComparable
    {
        //Please make sure that these text strings are relative to the deploy-NDI folder, and that they include 
        //slashes to indicate subdirectories where appropriate.  Examples:
        //
        //	"Testing\AnotherLevel.xml"
        //
        //	
        //Not:
        //	"/Browser/Folder/Somewhere/FileAsset.xml"
        //	"Folder\Child\Browser.dll"
        //	"something.xml"
        //	"contents.data"
        //	
        //Choose file and directory names carefully, because they could conceivably overlap with other Zarf archives, and
        //could become overwritten.
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(1)]
        public string Filename { get; set; }

        /// <summary>
        /// This is the text before the first dot, for example "499602d2.64" gives "499602d2". A
        /// null signature gives an empty string.
        /// </summary>
        [JsonIgnore]
        public string Sha1 => Signature == null ? string.Empty : Signature.Split('.')[0];

        /// <summary>
        /// This parses the text after the first dot as a decimal number, so "499602d2.64" gives 64.
        /// A signature without a dot throws an index exception, and a non-numeric part throws
        /// FormatException. A null signature gives 0.
        /// </summary>
        [JsonIgnore]
        public long Size => Signature == null ? 0 : Convert.ToInt64(Signature.Split('.')[1]);

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Size is left-aligned and padded to 11 characters so that filenames line up, for
            // example "499602d2.64          [a.xml]".
            sb.AppendFormat("{0}.{1,-11} [{2}]", Sha1, Size, Filename);

            return sb.ToString();
        }

        /// <summary>
        /// Compares the concatenation of filename and signature. Null or any non-FileInventory
        /// argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is FileInventory zfi)
            {
                // Dots (.) and slashes (/) both sort before any text in Ascii/Ansi, so we're really looking for not only the same filename, but ALSO same directory in the same exact way.
                var withSignature = (Filename + Signature).CompareTo(zfi.Filename + zfi.Signature);
                return withSignature; 
            }

            throw new ArgumentException("Object is not a FileInventory.", nameof(obj));
        }

        //example:
        // "499602d2.64"
        [JsonProperty(Required = Required.AllowNull)]
        [ProtoMember(2)]
        public string Signature { get; set; }
    }
}
