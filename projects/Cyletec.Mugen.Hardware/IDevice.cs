/*
 * Describes a hardware device by a settable name plus a read-only type and location.
 */
namespace Cyletec.Mugen
{
    public interface IDevice
    {
        string Name { get;  set; }
        string Type { get; }
        string Location { get; }
    }
}
