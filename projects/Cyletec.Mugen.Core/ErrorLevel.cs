namespace Cyletec.Mugen
{
    // StructureLogger uses these values to determine verbosity,
    //  smaller = more verbose

    public enum ErrorLevel
    {
        /// <summary>
        /// The numbering continues past Verbose into the trace and metric levels, so those levels
        /// count as more verbose than Verbose.
        /// </summary>
        Error = 0,
        Warning,
        Info,
        Verbose,
        ErrorTrace,
        OutputTrace,
        CyletecTrace,
        Metric,
        // Names other files use for the same levels.
        Debug = Verbose,
        Status = Info,
        InformSilent = Info,
        Critical = Error,
        IgnoreSilent = Error,
        Trace = CyletecTrace,
        TRACE = CyletecTrace,
        Low = Verbose,
        Log = Info,
    }
}
