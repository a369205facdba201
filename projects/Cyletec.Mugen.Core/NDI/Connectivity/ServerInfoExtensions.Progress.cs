using System;
using System.Threading;
using System.Threading.Tasks;
using Cyletec.Mugen;
using Cyletec.NDI.Infrastructure.Downloads;

namespace Cyletec.NDI.Connectivity
{
    public static partial class ServerInfoExtensions
    {
        /// <summary>
        /// Downloads a file from a given file URI, reporting <see cref="DownloadProgress"/>.
        /// </summary>
        public static Task DownloadFileAsync(this IServerInfo server, Uri uri, string fileName, CancellationToken cancellationToken, IProgress<DownloadProgress> progress)
        {
            return server.DownloadFileAsync(uri, fileName, cancellationToken, progress == null ? null : new DownloadProgressReporter(progress));
        }
    }
}
