using System.Collections.Generic;
using System.Linq;
using Cyletec.DevInterface.CommandlineParser;

namespace Cyletec.DevInterface.CommandLineApp
{
    static public class CommandOutputExtensions
    {
        /// <summary>
        /// True if any output has at least one report of Error severity or above. An empty sequence gives
        /// false.
        /// </summary>
        static public bool HasErrors(this IEnumerable<CommandOutput> results)
        {
            return results.Any(r => r.HasErrors());
        }

        static public bool HasErrors(this CommandOutput output)
        {
            // Error and the severities after it (Failure, CommandLineUserError, FATAL_UNRECOVERABLE)
            // count; warnings and lower do not.
            return output.Reports.Any(r => r.Severity >= ProblemSeverity.Error);
        }

    }
}
