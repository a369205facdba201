namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents an error that occurrs while checking on space available on the installation device.
    /// </summary>
    public class InstallationSpaceException : MugenException
    {
        /// <summary>
        /// There are no size properties, so only the message can report the space needed and found.
        /// </summary>
        public InstallationSpaceException(string info) : base(info) { }

        public InstallationSpaceException(string info, System.Exception inner_exception) : base(info, inner_exception) { }
    }
}
