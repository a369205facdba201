using System;

namespace Cyletec.NDI.Infrastructure.Downloads
{
    /// <summary>
    /// Progress of one download. The downloader reports the same instance again and again as it
    /// advances, so a listener can tell downloads apart by reference.
    /// </summary>
    public class DownloadProgress
    {
        /// <summary>Bytes of the file present so far (a resumed download counts the part kept from before).</summary>
        public long BytesTransferred { get; set; }

        /// <summary>Size of the whole file in bytes; 0 while it is not known.</summary>
        public long TotalBytes { get; set; }

        /// <summary>Estimated time left at the rate seen so far.</summary>
        public TimeSpan TimeRemaining { get; set; }

        /// <summary>0 to 100; 0 while the total is not known.</summary>
        public int PercentComplete
        {
            get { return TotalBytes > 0 ? (int)(BytesTransferred * 100 / TotalBytes) : 0; }
        }
    }
}
