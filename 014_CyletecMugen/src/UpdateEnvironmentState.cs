/*
 * Ten states of an update run, Searching through Error; Searching is first, so it is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace Cyletec.Mugen
{
    public enum UpdateEnvironmentState
    {
        Searching,
        NoUpdatesFound,
        NoUpdatesFoundWithError,
        UpdatesFound,
        UpdatesFoundWithMasterableIssue,
        Updating,
        Complete,
        Canceling,
        Canceled,
        Error
    }
}
