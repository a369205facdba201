/*
 * Supplies end user license text for a requested locale.
 */
namespace Cyletec.NDI.Common.Models
{
    public interface IEulaEntity
    {
        string GetEULA(string locale);
    }
}
