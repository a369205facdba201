using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Overloads under the parameter names some callers use. This logger writes only the log file
    /// (it has no telemetry client), so each one ends in the file-writing overload.
    /// </summary>
    public sealed partial class Logger
    {
        /// <summary>
        /// writeFile: whether the line is flushed to the log file before the call returns.
        /// </summary>
        public bool Log(string message, Guid eventContext, IDictionary<string, string> extraData, ErrorLevel level, bool writeFile)
        {
            return Log(message, eventContext, extraData, level, flush: writeFile, logToCloud: true);
        }

        /// <summary>
        /// sentry: send the exception to the error-reporting service as well; this logger has none,
        /// so the exception goes to the log file only.
        /// </summary>
        public bool Log(Exception exception, bool sentry, IDictionary<string, string> extraData = null)
        {
            return Log(exception, Guid.NewGuid(), extraData, flush: true);
        }

        /// <summary>
        /// isInstaller: the message comes from the installer; this logger keeps a single log file
        /// for every part, so it is written like any other message.
        /// </summary>
        public bool Log(string message, ErrorLevel level, bool isInstaller, bool flush = true)
        {
            return Log(message, level, flush);
        }
    }
}
