namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents an error that occurs while interacting with hardware.
    /// </summary>
    public class HardwareException : MugenException
    {
        public HardwareException(string info) : base(info) { }

        /// <summary>
        /// Wraps an exception from a device call, reporting it as a hardware failure.
        /// </summary>
        public HardwareException(string info, System.Exception inner_exception) : base(info, inner_exception) { }
    }
}
