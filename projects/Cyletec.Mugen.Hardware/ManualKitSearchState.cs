/*
 * States of a manual kit search: idle, running, succeeded or failed.
 */
namespace Cyletec.Mugen
{
    public enum ManualKitSearchState
        {
            NoSearchHappening,
            Searching,
            Success,
            Failure,
        };
}
