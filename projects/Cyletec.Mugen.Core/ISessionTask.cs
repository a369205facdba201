using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    /// <summary>Work to run when a session starts.</summary>
    public interface ISessionTask
    {
        /// <summary>
        /// Runs when a session starts.
        /// </summary>
        Task OnStartupAsync();
    }
}
