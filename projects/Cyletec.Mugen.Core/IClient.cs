/*
 * Describes one file transfer from a remote URL to a local file. It holds the request settings,
 * the byte and retry counters, the request and response objects, a completion event and the status
 * that results. Callers start it with StartDownload and stop it with Cancel or CancelAsync.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Cyletec.Mugen
{
    public interface IClient
    {
        bool Completed { get; }

        long BytesTransferredBeforeRetry { get; }

        uint NumberOfRetries { get; set; }

        void StartDownload();

        System.Net.ICredentials Credentials { get; set; }

        IList<string> RequestHeaders { get; set; }

        uint TransferAttempts { get; }

        /// <summary>
        /// A ManualResetEvent stays signaled once set until it is reset, so a thread that waits
        /// after completion still returns at once.
        /// </summary>
        ManualResetEvent DownloadCompletedEvent { get; }

        Uri remote_url { get; set; }

        string local_file { get; set; }

        string hash { get; set; }

        WebRequest request { get; }

        WebResponse response { get; }

        bool IsBusy { get; }

        long ContentLength { get; }

        long TotalBytesTransferred { get; }

        long LastBytesTransferred { get; }

        long ExpectedSizeToTransfer { get; set; }

        long LastMeasuredBytesTransferred { get; set; }

        bool in_cache { get; }

        string content { get; set; }

        /// <summary>
        /// This carries the caller object that the handler-based IUpDownloader.Download overloads
        /// accept as userobj.
        /// </summary>
        object userobj { get; set; }

        void Cancel();

        void CancelAsync();

        int statuscode { get; set; }

        string statusmsg { get; set; }
    }
}
