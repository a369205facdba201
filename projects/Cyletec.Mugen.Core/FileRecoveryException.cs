namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents an error that occurrs while recovering a file.
    /// </summary>
    public class FileRecoveryException : MugenException
    {
        /// <summary>
        /// Message-only form, for recovery failures raised without an underlying exception.
        /// </summary>
        public FileRecoveryException(string info) : base(info) { }

        public FileRecoveryException(string info, System.Exception inner_exception) : base(info, inner_exception) { }
    }
}
