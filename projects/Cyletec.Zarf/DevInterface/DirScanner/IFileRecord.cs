/*
 * Describes a file by name, size, UTC write time and signatures, with an asynchronous SHA1
 * calculation and a method to force a given SHA1 value.
 */
using System.Threading.Tasks;

namespace Cyletec.DevInterface.DirScanner
{
    public interface IFileRecord
    {
        string CalculatedSignature { get; }
        string FileName { get; }
        string OptionalSHA1 { get; }
        long LastWriteTimeUTC { get; }
        long Size { get; }

        Task<string> CalculateSHA1();

        void ForceSHA1ToSpecificValue(string value);
    }
}
