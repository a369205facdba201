using System;

namespace Cyletec.Mugen
{
    /// <summary>Receives trace messages and determines where they go.</summary>
    public delegate void TraceHandler(string message);

    /// <summary>Logger for the application.</summary>
    public interface ILogger : IDisposable
    {
        /// <summary>
        /// Subscribers receive trace text meant for standard output or standard error.
        /// </summary>
        event TraceHandler StdOutTrace;
        event TraceHandler StdErrTrace;

        /// <summary>
        /// Messages are filtered against this level using the ErrorLevel order.
        /// </summary>
        ErrorLevel ErrLevel { get; set; }

        string LogFilePath { get; set; }

        /// <summary>
        /// The log size limit, given as a long.
        /// </summary>
        long MaxFileSize { get; set; }

        /// <summary>
        /// flush defaults to true, so each call forces a write unless the caller opts out.
        /// </summary>
        bool Log(string message, ErrorLevel level, bool flush = true);

        /// <summary>Logs exceptions to a circular log.</summary>
        /// <param name="exception">The exception to put into the log.</param>
        /// <param name="flush">True if you want to fsync() the metadata to the file before the log returns.</param>
        /// <returns>True if the operation was successful.</returns>
        bool Log(Exception exception, bool flush = true);

        /// <summary>
        /// Logs a byte buffer at the given level.
        /// </summary>
        void dumpbin(byte[] buffer, ErrorLevel level);

        /// <summary>Prevents a file operation from going through the file cache manager with a delay.</summary>
        /// <returns>True if the operation was successful.</returns>
        bool Flush();

        /// <summary>Black list makes sure that we don't log production secrets or sensitive data.</summary>
        bool BlackListedTextRemovalEnabled { get; set; }

    }
}
