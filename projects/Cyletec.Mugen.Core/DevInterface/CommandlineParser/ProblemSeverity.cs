using Cyletec.DevInterface;
using Cyletec.DevInterface.CommandlineParser;
using Cyletec.NDI.Infrastructure.IO;

namespace Cyletec.DevInterface.CommandlineParser
{
    /// <summary>
    /// Severity of problem categories in the order of increasingness criticalness
    /// </summary>
    public enum ProblemSeverity
    {
        /// <summary>
        /// The values increase with severity, so comparisons such as "&gt;= Warning" depend on this
        /// order.
        /// </summary>
        Diagnostic = 0,
        Info,
        Warning,
        Error,
        Failure,
        CommandLineUserError,
        FATAL_UNRECOVERABLE
    }
}
