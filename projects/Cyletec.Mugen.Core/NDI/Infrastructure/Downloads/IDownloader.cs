using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.NDI.Infrastructure.Downloads
{
    /// <summary>
    /// Interface used to download content from a remote url.
    /// </summary>
    public interface IDownloader
    {
        /// <summary>
        /// allowResume defaults to true, so a partly downloaded file may be resumed; progress may
        /// be null.
        /// </summary>
        Task DownloadFileAsync(HttpClient client, Uri uri,
            string destinationFile, CancellationToken cancellationToken = default(CancellationToken),
            IProgress<DownloadProgress> progress = null, bool allowResume = true);
    }
}
