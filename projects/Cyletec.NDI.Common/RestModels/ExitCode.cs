/*
 * Pairs a numeric exit code with a flag that says whether that code means success.
 */
namespace Cyletec.NDI.Common.RestModels
{
    public class ExitCode
    {
        public int Code { get; set; }
        public bool IsSuccess { get; set; }
    }
}
