/*
 * Three expiration states; Current is first, so it is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace Cyletec.Mugen
{
    public enum MasterableExpiration
    {
        Current,
        Expired,
        Pending
    }
}
