/*
 * Lists four manual kit search states; NoSearchHappening is the default value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Cyletec.Mugen
{
    public enum ManualKitSearchState
    {
        NoSearchHappening,
        Searching,
        Success,
        Failure
    }
}
