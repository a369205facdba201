namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents an error that occurs while using the Recorder.
    /// </summary>
    public class RecorderException : MugenException
    {
        public RecorderException(string info) : base(info) { }

        /// <summary>
        /// Wraps a caught exception, reporting it as a Recorder failure.
        /// </summary>
        public RecorderException(string info, System.Exception inner_exception) : base(info, inner_exception) { }
    }
}
