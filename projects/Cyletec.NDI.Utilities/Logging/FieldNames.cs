/*
 * Central list of the property and metric key strings, so loggers and callers spell the same keys
 * alike.
 */
using System;

namespace Cyletec.NDI.Utilities.Logging
{
    public static class FieldNames
    {
        /// <summary>
        /// Keys for HTTP request data; EventSourceLogger.Request uses ResponseCode, HttpMethod and
        /// Url.
        /// </summary>
        public static class Request
        {
            public static readonly string RemoteIp = "remote-ip";
            public static readonly string RemotePort = "remote-port";
            public static readonly string LocalIp = "local-ip";
            public static readonly string LocalPort = "local-port";
            public static readonly string XForwardedFor = "x-forwarded-for";
            public static readonly string Range = "range";
            public static readonly string Host = "host";
            public static readonly string Path = "path";
            public static readonly string QueryString = "query-string";
            public static readonly string UserAgent = "user-agent";
            public static readonly string Referer = "referer";
            public static readonly string Via = "via";
            /// <summary>
            /// Unlike the hyphenated keys around it, this one and EventTime are camel case;
            /// changing either renames the key consumers see.
            /// </summary>
            public static readonly string ResponseCode = "responseCode";
            public static readonly string HttpMethod = "http-method";
            public static readonly string Url = "url";
            public static readonly string RawUrl = "raw-url";
        }

        /// <summary>
        /// General keys; EventSourceLogger.Request writes EventTime and Duration, the latter
        /// holding milliseconds.
        /// </summary>
        public static readonly string ExceptionData = "exception-data";
        public static readonly string Duration = "time-elapsed";
        public static readonly string EventTime = "eventTime";
        public static readonly string HostName = "hostname";
        public static readonly string Size = "size";
        public static readonly string FileName = "filename";
        public static readonly string BlobId = "blob-id";
        public static readonly string UserName = "user-name";
        public static readonly string CustomMessage = "custom-message";
    }
}
