using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.NDI.Connectivity
{
    /// <inheritdoc />
    public class Downloader : IDownloader
    {
        /// <summary>
        /// 1048576 bytes is 1 MiB per copy buffer.
        /// </summary>
        private const int DefaultBufferSize = 1048576;

        /// <summary>
        /// The semaphore is static, so at most five downloads run at once across all Downloader
        /// instances.
        /// </summary>
        private static readonly SemaphoreSlim DownloadLimiter = new SemaphoreSlim(5);

        /// <inheritdoc />
        [SuppressMessage("mugen-flow", "async-method-without-cancellable-call-warning", Justification = "We're using our own limitation mechanism and we don't need the cancellations from the outer world to impact the progress of our operations")]
        public async Task DownloadFileAsync(HttpClient client, Uri uri, string destinationFile, CancellationToken cancellationToken = default(CancellationToken), IProgress<long> progress = null, bool allowResume = true)
        {
            // The wait takes no token, so a download queued behind five others cannot be cancelled
            // while it waits.
            await DownloadLimiter.WaitAsync();

            try
            {
                string downloadFile = GetDownloadPath(destinationFile, allowResume);

                if (allowResume && File.Exists(downloadFile))
                {
                    var fi = new FileInfo(downloadFile);
                    // The Range header goes on the client's default headers, so later requests
                    // through the same client also send it. A 1000-byte partial file sends
                    // "bytes=1000-".
                    client.DefaultRequestHeaders.Range = new RangeHeaderValue(fi.Length, null);
                }

                var response = await client.GetAsync(uri);
                if (allowResume && response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                {
                    // The partial file is no prefix of the file (already whole or left from
                    // another one), so it is dropped and the whole file is requested.
                    File.Delete(downloadFile);
                    client.DefaultRequestHeaders.Range = null;
                    response = await client.GetAsync(uri);
                }

                response.EnsureSuccessStatusCode();
                using (var content = await response.Content.ReadAsStreamAsync())
                {
                    // A resumed range (206) is appended to the partial file. Otherwise the file
                    // written (partial file or destination) is created or truncated.
                    using (var file = allowResume && response.StatusCode == HttpStatusCode.PartialContent ? File.Open(downloadFile, FileMode.Append) : File.Create(downloadFile))
                    {
                        await content.CopyToAsync(file, cancellationToken, progress, DefaultBufferSize);
                    }
                }

                if (allowResume)
                {
                    // The partial file is moved to the destination only after a full copy.
                    // An existing destination is replaced, as in the non-resume path.
                    if (File.Exists(destinationFile))
                    {
                        File.Delete(destinationFile);
                    }

                    File.Move(downloadFile, destinationFile);
                }
            }
            finally
            {
                // Released in finally so a failed download still frees its slot.
                DownloadLimiter.Release();
            }
        }

        /// <summary>
        /// Creates a special file path for a given output file path and a flag saying if we allow resume.
        /// A path is returned regardless of the flag's value.
        /// </summary>
        /// <param name="destinationFile">Intended destination file.</param>
        /// <param name="allowResume">Flag indicating if download should support resume of downloads.</param>
        /// <returns>Special file path which has the capability to support resume of a partial download.</returns>
        public string GetDownloadPath(string destinationFile, bool allowResume)
        {
            if (!allowResume)
            {
                return destinationFile;
            }

            // With resume on, the partial file sits next to the destination and is named after it
            // plus a hash of user and machine. For example, "a.zip" becomes
            // "a.zip.<hash>.partial".
            FileInfo file = new FileInfo(destinationFile);
            string filename = file.Name;

            string username;

            try
            {
                // If the user or machine name cannot be read, an empty string is used instead, so
                // the path can still be built.
                username = Environment.UserName.ToLowerInvariant();
            }
            catch
            {
                username = string.Empty;
            }

            string machinename;

            try
            {
                machinename = Environment.MachineName.ToUpperInvariant();
            }
            catch
            {
                machinename = string.Empty;
            }

            string userName = username + machinename;

            // string.GetHashCode is not guaranteed stable across runtimes or processes, so the
            // partial file name stays tied to that.
            return Path.Combine(file.DirectoryName, string.Format("{0}.{1}.partial", filename, userName.GetHashCode()));
        }
    }
}
