/*
 * At session startup, loads the manifest first and only then starts the hourly check; if loading
 * throws, the check is never started.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public class ManifestSessionTask : ISessionTask
    {
        private readonly IManifestService _manifestService;

        public ManifestSessionTask(IManifestService manifestService)
        {
            _manifestService = manifestService;
        }

        public async Task OnStartupAsync()
        {
            await _manifestService.GetManifestRemotelyAsync(CancellationToken.None);
            _manifestService.StartCheckingForManifestChanges();
        }
    }
}
