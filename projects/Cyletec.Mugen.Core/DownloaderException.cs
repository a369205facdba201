namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents an error that occurs while performing a download.
    /// </summary>
    public class DownloaderException : MugenException
    {
        public DownloaderException(string info) : base(info) { }

        /// <summary>
        /// Wraps a caught exception, reporting it as a download failure.
        /// </summary>
        public DownloaderException(string info, System.Exception inner_exception) : base(info, inner_exception) { }
    }
}
