using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyletec.Mugen;

namespace Cyletec.NDI.Connectivity
{
    /// <summary>
    /// Represents the helper class to <see cref="IServerInfo"/> instances.
    /// </summary>
    public static partial class ServerInfoExtensions
    {
        /// <summary>
        /// Represents the HTTP header name of schema version.
        /// </summary>
        public const string SchemaHeaderName = "X-Cyletec-NDI-Schema-Versions";

        /// <summary>
        /// Represents supported versions number of schema files.
        /// </summary>
        public static readonly int[] SupportedSchemaVersions = { 7, 8, 9, 10, 11, 12 };

        /// <summary>
        /// Represents the HTTP header value of supported version numbers, ordered descending.
        /// </summary>
        public static readonly string SchemaHeaderValue = string.Join(",", SupportedSchemaVersions.OrderByDescending(i => i));

        /// <summary>
        /// Downloads a file from a given file URI.
        /// </summary>
        /// <param name="server">The <see cref="IServerInfo"/> instance.</param>
        /// <param name="uri">The URI of the file to download.</param>
        /// <param name="fileName">The destination path of the downloaded file.</param>
        /// <param name="cancellationToken">Cancellation token for the request operation.</param>
        /// <param name="progress">The progress parameter.</param>
        /// <returns> A task for the downloaded file. </returns>
        public static Task DownloadFileAsync(this IServerInfo server, Uri uri, string fileName, CancellationToken cancellationToken = default(CancellationToken), IProgress<long> progress = null)
        {
            // The value is the negation, so manifests and NDISetup.exe get allowResume false and
            // are downloaded in full, while other files may resume.
            bool alwaysRedownload = !IsAlwaysRedownloadableFile(fileName);

            var downloader = new Downloader();
            // A new handler and client are created per call, so the Range and schema headers set
            // on one download do not reach another.
            var hch = new System.Net.Http.HttpClientHandler() { Credentials = server.GetCredentials(null) };
            var client = new System.Net.Http.HttpClient(hch);

            client.DefaultRequestHeaders.Add("User-Agent", UserAgent.Current);

            var headers = server.GetHeadersEx();
            
            if (headers != null)
            {
                // Server headers are added after the User-Agent. Adding a second User-Agent
                // through this list may throw or combine the values, depending on HttpClient's
                // header validation.
                headers.ForEach(kvp => client.DefaultRequestHeaders.Add(kvp.Key, kvp.Value));
            }

            // Only manifest requests advertise schema versions, listed highest first, for example
            // "12,11,10,9,8,7".
            if (IsManifest(fileName))
            {
                // Use HTTP-header to advertise preferred response schema versions
                client.DefaultRequestHeaders.Add(SchemaHeaderName, SchemaHeaderValue);
            }

            return downloader.DownloadFileAsync(client, uri, fileName, cancellationToken, progress, alwaysRedownload);
        }

        private static bool IsManifest(string fileName)
        {
            // This is a substring test, so any path containing "manifest.xml" matches, including
            // one inside a directory name.
            return fileName.Contains("manifest.xml");
        }

        /// <summary>
        /// Determines if the specified file is one which is always downloaded again in full.
        /// </summary>
        /// <param name="filename"> The specified file. </param>
        /// <returns> True if this file is always downloaded again in full. False if a partial download may be resumed. </returns>
        private static bool IsAlwaysRedownloadableFile(string filename)
        {
            if (filename.Contains("manifest.xml"))
            {
                return true;
            }

            if (filename.Contains("NDISetup.exe"))
            {
                return true;
            }

            return false;
        }
    }
}
