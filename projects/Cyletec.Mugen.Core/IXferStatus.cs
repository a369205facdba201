using System;
using System.Threading;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Status of one transfer request. The progress value is a percentage, code and status carry
    /// the HTTP result, lastException keeps the most recent failure, and iscomplete is signalled
    /// when the file has been downloaded.
    /// </summary>
    public interface IXferStatus
    {
        /// <summary>
        /// The client requesting the file. 
        /// </summary>
        IClient client { get; }

        /// <summary>
        /// Cancels this request.
        /// </summary>
        void abort();

        /// <summary>
        /// The percent complete this request is.
        /// </summary>
        float progress { get; }

        /// <summary>
        /// The content length of this request.
        /// </summary>
        long size { get; }

        /// <summary>
        /// The HTTP status code returned by this request.
        /// </summary>
        int code { get; }

        /// <summary>
        /// The HTTP status message returned by this request.
        /// </summary>
        string status { get; }

        /// <summary>
        /// The last exception thrown during this request.
        /// </summary>
        Exception lastException { get; }

        /// <summary>
        /// Signaled when the file has been downloaded.
        /// </summary>
        ManualResetEvent iscomplete { get; }

        /// <summary>
        /// The URL that the file was requested from.
        /// </summary>
        Uri remote_url { get; }

        /// <summary>
        /// The path on the local file system where this file was to be saved.
        /// </summary>
        string local_file { get; }

        /// <summary>
        /// The HTTP content returned by this request.
        /// </summary>
        string content { get; }
    }
}
