namespace Cyletec.Mugen
{
    using Cyletec.NDI.Connectivity;
    using Cyletec.NDI.Infrastructure.Downloads;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Services for application updates
    /// </summary>
    public class AppUpdateServices : IAppUpdateServices
    {
        private readonly ISession _session;
        private readonly ICacheManager _cacheManager;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="session"></param>
        /// <param name="cacheManager">Cache manger to get the cache location.</param>
        public AppUpdateServices(ISession session, ICacheManager cacheManager)
        {
            _session = session;
            _cacheManager = cacheManager;
        }

        /// <summary>
        ///  Updates the application to the provided version.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for aborting the operation.</param>
        /// <returns>Task of the operation being performed.</returns>
        public async Task UpdateAppAsync(CancellationToken cancellationToken = default(CancellationToken), IProgress<DownloadProgress> progress = null)
        {
            var manifest = this._session.GetManifest();
            if (!manifest.ClientUpdateRequired)
            {
                throw new Exception("Update not required.");
            }

            // The file name is fixed, so every update downloads to the same path in the cache.
            var setupFile = Path.Combine(_cacheManager.CacheLocation, "TORRALIXSetup.exe");

            await this._session.Server.DownloadFileAsync(new Uri(manifest.UpdateUrl), setupFile, cancellationToken, progress);
            // Checked again after the download, so a cancel that arrives as the download completes
            // does not launch setup.
            cancellationToken.ThrowIfCancellationRequested();
           
            // ErrorDialog only works with UseShellExecute set to true. It lets Windows show its
            // own dialog if setup cannot be started.
            var proc = new Process()
            {
                StartInfo = new ProcessStartInfo(setupFile)
                {
                    UseShellExecute = true,
                    CreateNoWindow = false,
                    ErrorDialog = true
                }
            };

            proc.Start();
        }
    }
}
