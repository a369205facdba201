/*
 * Three states a connection can be in: connecting, failure, or success.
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
