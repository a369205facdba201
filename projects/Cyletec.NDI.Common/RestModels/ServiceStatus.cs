/*
 * Two-state service health value, where Up is the default zero value.
 */
namespace Cyletec.NDI.Common.RestModels
{
    public enum ServiceStatus
    {
        Up,
        Down
    }
}
