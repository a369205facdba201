using System.Collections.Generic;

namespace Cyletec.DevInterface.CommandlineParser
{
    /// <summary>
    /// Container for the final data we need to consider when running a BuildCommand CLP
    /// </summary>
    public class SecondOrderParseResults
    {
        /// <summary>
        /// This result effort covers stuff going from 1st order -> 2nd order parse results
        /// </summary>
        public string System { get { return "Parser - IR to Objects"; } }

        /// <summary>
        /// Declares how we're supposed to act throughout the system
        /// </summary>
        public List<SwitchInvoker> Switches { get; set; }

        /// <summary>
        /// The commands are built in their own mini invokers
        /// </summary>
        public List<CommandInvoker> Commands { get; set; }

        /// <summary>
        /// Collection with whatever problems have occured up this point
        /// </summary>
        public List<ErrorTextAndHelp> Problems { get; set; }

        /// <summary>
        /// An easy way to check if anything has gone wrong
        /// </summary>
        public bool IsOkay
        {
            get
            {
                // KLUDGE - nothing in the Problems list makes this IsOkay
                List<ErrorTextAndHelp> p = Problems;
                if (p == null || p.Count == 0)
                    return true;

                // Follows the same rule as FirstOrderParseResults: okay only if every problem is
                // Diagnostic.
                bool allDiagnostic = true;
                foreach (var error in p)
                {
                    if (error.Severity != ProblemSeverity.Diagnostic)
                    {
                        allDiagnostic = false;
                        break;
                    }
                }

                return allDiagnostic;
            }
        }
    }
}
