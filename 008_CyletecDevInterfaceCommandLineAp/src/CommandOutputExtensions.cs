using System.Collections.Generic;
using System.Linq;
using Cyletec.DevInterface.CommandlineParser;

namespace Cyletec.DevInterface.CommandLineApp
{
    static public class CommandOutputExtensions
    {
        /// <summary>
        /// True if any output has at least one Error-severity report. An empty sequence gives
        /// false.
        /// </summary>
        static public bool HasErrors(this IEnumerable<CommandOutput> results)
        {
            return results.Any(r => r.HasErrors());
        }

        static public bool HasErrors(this CommandOutput output)
        {
            // Warnings and other severities do not count as errors.
            return output.Reports.Any(r => r.Severity == ProblemSeverity.Error);
        }

    }
}
