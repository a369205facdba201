/*
 * Payload written by EventSourceLogger: message, caller properties and metrics, and the combined
 * context.
 */
using System.Collections.Generic;
using System.Diagnostics.Tracing;

namespace Cyletec.NDI.Utilities.Logging
{
    [EventData]
    public class EventSourceData
    {
        public string Message { get; set; }
        public IDictionary<string, string> Properties { get; set; }
        public IDictionary<string, double> Metrics { get; set; }

        public Context Context { get; set; }
    }
}
