namespace Cyletec.NDI.Infrastructure.Downloads
{
    /// <summary>
    /// Factory class to get instances of the IDownloader interface.
    /// </summary>
    public interface IDownloaderFactory
    {
        /// <summary>
        /// Gets an instance of an IDownloader class.
        /// </summary>
        /// <returns>IDownloader instance.</returns>
        IDownloader GetDownloader();
    }
}
