using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.NDI.Connectivity
{
    /// <summary>
    /// Stream copy with progress, used by <see cref="Downloader"/>.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Copies <paramref name="source"/> to <paramref name="destination"/> in chunks of
        /// <paramref name="bufferSize"/> bytes and reports the number of bytes copied so far after
        /// each chunk.
        /// </summary>
        public static async Task CopyToAsync(this Stream source, Stream destination, CancellationToken cancellationToken, IProgress<long> progress, int bufferSize)
        {
            var reporter = progress as DownloadProgressReporter;
            if (reporter != null)
            {
                reporter.Start(destination.CanSeek ? destination.Length : 0, source.CanSeek ? source.Length : -1);
            }

            var buffer = new byte[bufferSize];
            long copied = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
            {
                await destination.WriteAsync(buffer, 0, read, cancellationToken);
                copied += read;
                progress?.Report(copied);
            }
        }
    }
}
