/*
 * Holds a numeric exit code and a separate success flag, both settable.
 */
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    internal class ExitCode : IExitCode
    {
        public int Code { get; set; }
        public bool IsSuccess { get; set; }
    }
}
