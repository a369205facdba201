/*
 * At startup, reapplies the cache manager's current cache location and keep-files flag. If that
 * request does not report Successful, it switches to InstallerState.DefaultCacheLocation with the
 * same flag, without checking that second result. The method does its work synchronously and
 * returns an already completed task.
 */
namespace Cyletec.Mugen
{
    using System.Threading.Tasks;

    /// <summary>
    /// Cache manager session task to validate the cache location.
    /// </summary>
    public class CacheManagerSessionTask 
        : ISessionTask
    {
        #region Private Fields

        private ICacheManager _installerState;

        #endregion

        #region Construction

        public CacheManagerSessionTask(ICacheManager cacheManager)
        {
            _installerState = cacheManager;
        }

        #endregion

        #region ISessionTask Methods

        public Task OnStartupAsync()
        {
            if (_installerState.SetCacheLocation(_installerState.CacheLocation, _installerState.KeepFilesInCache).ResultType != RequestResult.Result.Successful)
            {
                _installerState.SetCacheLocation(InstallerState.DefaultCacheLocation, _installerState.KeepFilesInCache);
            }

            return Task.FromResult(true);
        }

        #endregion
    }
}
