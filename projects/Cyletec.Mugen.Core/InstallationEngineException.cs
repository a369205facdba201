namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents an error that occurrs while interacting with the Installation Engine.
    /// </summary>
    public class InstallationEngineException : MugenException
    {
        /// <summary>
        /// Message-only form, for engine failures with no caught exception behind them.
        /// </summary>
        public InstallationEngineException(string info) : base(info) { }

        public InstallationEngineException(string info, System.Exception inner_exception) : base(info, inner_exception) { }
    }
}
