/*
 * States of an environment update, running from the search through updating to completion,
 * cancellation, or error.
 */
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
