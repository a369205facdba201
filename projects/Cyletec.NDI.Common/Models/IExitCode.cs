/*
 * Settable process exit code paired with its success flag.
 */
namespace Cyletec.NDI.Common.Models
{
    public interface IExitCode
    {
        int Code { get; set; }
        bool IsSuccess { get; set; }
    }
}
