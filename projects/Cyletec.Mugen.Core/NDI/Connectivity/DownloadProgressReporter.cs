using System;
using System.Diagnostics;
using Cyletec.NDI.Infrastructure.Downloads;

namespace Cyletec.NDI.Connectivity
{
    /// <summary>
    /// Turns the byte counts of a stream copy (<see cref="StreamExtensions.CopyToAsync"/>) into
    /// <see cref="DownloadProgress"/> reports: one instance per download, updated and reported on
    /// every chunk.
    /// </summary>
    public class DownloadProgressReporter : IProgress<long>
    {
        private readonly IProgress<DownloadProgress> _target;
        private readonly DownloadProgress _progress = new DownloadProgress();
        private readonly Stopwatch _clock = new Stopwatch();
        private long _offset;

        public DownloadProgressReporter(IProgress<DownloadProgress> target)
        {
            _target = target;
        }

        /// <summary>
        /// Called when the copy starts: offset = bytes already in the destination (a resumed
        /// download), length = bytes to copy, or -1 when the source cannot tell.
        /// </summary>
        public void Start(long offset, long length)
        {
            _offset = offset;
            _progress.BytesTransferred = offset;
            _progress.TotalBytes = length >= 0 ? offset + length : 0;
            _progress.TimeRemaining = TimeSpan.Zero;
            _clock.Restart();
            _target.Report(_progress);
        }

        /// <summary>Receives the number of bytes copied so far in this copy.</summary>
        public void Report(long value)
        {
            _progress.BytesTransferred = _offset + value;
            if (_progress.TotalBytes < _progress.BytesTransferred && _progress.TotalBytes != 0)
            {
                _progress.TotalBytes = _progress.BytesTransferred;
            }

            var seconds = _clock.Elapsed.TotalSeconds;
            if (value > 0 && seconds > 0 && _progress.TotalBytes > 0)
            {
                var bytesPerSecond = value / seconds;
                _progress.TimeRemaining = TimeSpan.FromSeconds((_progress.TotalBytes - _progress.BytesTransferred) / bytesPerSecond);
            }

            _target.Report(_progress);
        }
    }
}
