namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents an error that occurrs while attempting to access a resource.
    /// </summary>
    public class AccessException : MugenException
    {
        public AccessException(string info) : base(info) { }

        /// <summary>
        /// Passes the caught exception to MugenException with the message, keeping its cause.
        /// </summary>
        public AccessException(string info, System.Exception inner_exception) : base(info, inner_exception) { }
    }
}
