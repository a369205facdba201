using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Represents an exit code to return back to main
    /// </summary>
    class ExitCode : IExitCode
    {
        /// <summary>
        ///  Gets the exit code
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// Gets if the exit code was a success
        /// </summary>
        public bool IsSuccess { get; set; }
    }
}
