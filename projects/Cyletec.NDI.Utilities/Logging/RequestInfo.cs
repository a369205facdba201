/*
 * Holds one finished HTTP request; loggers print or flatten it into key/value data, and
 * EventSourceLogger turns Duration into milliseconds.
 */
using System;

namespace Cyletec.NDI.Utilities.Logging
{
    public class RequestInfo
    {
        public TimeSpan Duration { get; set; }
        public string HttpMethod { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string ResponseCode { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public bool? Success { get; set; }
        public Uri Url { get; set; }
    }
}
