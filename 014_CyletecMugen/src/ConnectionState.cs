/*
 * Enumerates three connection outcomes: Connecting, Failure and Success.
 */
namespace Cyletec.Mugen
{
    public enum ConnectionState
    {
        Connecting,
        Failure,
        Success
    }
}
