using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.NDI.Connectivity
{
    /// <summary>
    /// Represents a downloader that allows various options, such as resume downloads.
    /// </summary>
    public interface IDownloader
    {
        /// <summary>
        /// Downloads a file from a given file URI.
        /// </summary>
        /// <param name="client">Client to use in order to obtain headers and properties.</param>
        /// <param name="uri">The URI of the file to download.</param>
        /// <param name="destinationFile">The destination path of the downloaded file.</param>
        /// <param name="cancellationToken">Cancellation token for the request operation.</param>
        /// <param name="progress">Progress callback to notify when downloading progresses.</param>
        /// <param name="allowResume">Flag to indicate if it should support resume of partial downloads.</param>
        /// <returns>A task that completes when the file has been downloaded and placed in the destination location.</returns>
        Task DownloadFileAsync(HttpClient client, Uri uri, string destinationFile, CancellationToken cancellationToken = default(CancellationToken), IProgress<long> progress = null, bool allowResume = true);
    }
}
