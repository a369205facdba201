using Cyletec.NDI.Common;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Cyletec.DevInterface.CommandlineParser
{
    /// <summary>
    /// Container for what is pulled out of the raw command parse
    /// (or lack thereof), int eh form of a bunch of strings.
    /// These eventually need to be matched up against the type options
    /// the system knows about, and converted into real objects with commands
    /// indicating method invocation params.
    /// </summary>
    public class FirstOrderParseResults
    {
        /// <summary>
        /// This result effort covers w/e the first route of parsing command strings now is - string.Process
        /// </summary>
        public string System { get { return "Parser - Text to IR"; } }

        /// <summary>
        /// Declares how we're supposed to act throughout the system
        /// - explicit results, names match the real/null objects in the DI container
        /// </summary>
        public List<string> Switches { get; set; }

        /// <summary>
        /// Holds the actual user command strings that we want to parse/match
        /// </summary>
        public List<List<string>> CommandBlocks { get; set; }

        /// <summary>
        /// Collection with whatever problems have occured up this point
        /// </summary>
        public List<ErrorTextAndHelp> Problems { get; set; }

        /// <summary>
        /// An easy way to check if anything has gone wrong
        /// </summary>
        public bool IsOkay
        {
            // Only Diagnostic problems allow the results to be okay. A Warning counts as a
            // failure.
            get
            {
                // KLUDGE - nothing in the Problems list makes this IsOkay
                List<ErrorTextAndHelp> p = Problems;
                if (p == null || p.Count == 0)
                    return true;

                // Let diagnostic messages remain in the list
                return p.All(etah => etah.Severity == ProblemSeverity.Diagnostic);
            }
        }
    }
}
