/*
 * Three expiration states, each pinned to an explicit integer value from 0 to 2.
 */
namespace Cyletec.Mugen
{
    public enum MasterableExpiration
    {
        Current = 0,
        Expired = 1,
        Pending = 2
    }
}
