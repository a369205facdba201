/*
 * Ranks parser problems, lowest first; the parser uses Warning and Error.
 */
namespace Cyletec.DevInterface.CommandlineParser
{
    public enum ProblemSeverity
    {
        Diagnostic,
        Info,
        Warning,
        Error
    }
}
