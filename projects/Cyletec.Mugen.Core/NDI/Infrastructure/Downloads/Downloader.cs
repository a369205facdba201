using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cyletec.NDI.Connectivity;

namespace Cyletec.NDI.Infrastructure.Downloads
{
    /// <summary>
    /// The resuming HTTP downloader (<see cref="Cyletec.NDI.Connectivity.Downloader"/>) as an
    /// <see cref="IDownloader"/> that reports <see cref="DownloadProgress"/>.
    /// </summary>
    public class Downloader : Cyletec.NDI.Connectivity.Downloader, IDownloader
    {
        Task IDownloader.DownloadFileAsync(HttpClient client, Uri uri, string destinationFile, CancellationToken cancellationToken,
            IProgress<DownloadProgress> progress, bool allowResume)
        {
            return DownloadFileAsync(client, uri, destinationFile, cancellationToken,
                progress == null ? null : new DownloadProgressReporter(progress), allowResume);
        }
    }
}
