namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents an error that occurrs while preparing to or performing a installation.
    /// </summary>
    public class InstallerException : MugenException
    {
        public InstallerException(string info) : base(info) { }

        /// <summary>
        /// Wraps a caught exception so callers handle it as an installation failure.
        /// </summary>
        public InstallerException(string info, System.Exception inner_exception) : base(info, inner_exception) { }
    }
}
