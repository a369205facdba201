namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents an error that occurrs while attempting to authenticate a user or machine.
    /// </summary>
    public class AuthenticationException : MugenException
    {
        /// <summary>
        /// Without a message, this falls back to the localized bad-credentials text.
        /// </summary>
        public AuthenticationException() : this(Localization.Errors_BadCredentials) { }

        public AuthenticationException(string info) : base(info) { }

        public AuthenticationException(string info, System.Exception inner_exception) : base(info, inner_exception) { }
    }
}
