namespace Cyletec.Mugen
{
    /// <summary>Creates and holds the current session.</summary>
    public interface ISessionManager
    {
        /// <summary>
        /// Creates a new session; Disconnected is the session used when no server is connected.
        /// </summary>
        ISession CreateSession();

        ISession Current { get; set; }

        ISession Disconnected { get; }
    }
}
