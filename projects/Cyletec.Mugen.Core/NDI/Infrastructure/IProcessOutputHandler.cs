namespace Cyletec.NDI.Infrastructure
{
    /// <summary>
    /// Receives process output one line at a time.
    /// </summary>
    public interface IProcessOutputHandler
    {
        /// <summary>
        /// Rather than directly writing to stdout or stderr, the ILog Write method
        /// is called, which allows for the protection output redirection if this
        /// installer is being invoked by C2Installer (Megazarf).
        /// </summary>
        /// <param name="message">The line to write</param>
        void Write(string message);
    }
}
