/*
 * Severity levels in ascending order, with All at 0 and Off at 99.
 */
namespace Cyletec.NDI.Utilities.Logging
{
    public enum LogLevel
    {
        All = 0,
        Verbose,
        Information,
        Warning,
        Error,
        Critical,
        Off = 99
    }
}
