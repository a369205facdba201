/*
 * On startup, outside command-line mode, finds the latest release of each family flagged Required
 * in the session manifest that the recorder service reports as not installed, and installs those
 * releases while a busy popup is shown. GetRequiredComponentsToUpdate builds that list: when
 * offline it keeps only the releases the cache manager does not report as non-cached, and when
 * online it maps each one to the installer engine's own release object by id. OnStartupAsync marks
 * each release as its family's selected release and runs the engine. A static semaphore serializes
 * these installs across all instances. Failures are logged and shown as an error popup rather than
 * thrown.
 */
namespace Cyletec.Mugen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Cyletec.NDI.Common;
    using Cyletec.NDI.Common.Models;
    using Cyletec.NDI.UI.Dialogs;

    /// <summary>
    /// Class for handling the task of looking for required TORRALIX Components to install and install the updates.
    /// </summary>
    public class AppComponentSessionTask 
        : ISessionTask
    {
        #region Private Fields

        private readonly ISession _session;
        private readonly ICacheManager _cacheManager;
        private readonly IApplicationContext _applicationState;
        private readonly IRecorderService _recorderService;
        private readonly IPopupManager _popupManager;
        private BusyPopup _busyPopup;
        /// <summary>
        /// Static, so every instance in the process shares it; with a count of 1, a second startup
        /// waits until the first install has finished.
        /// </summary>
        private static readonly SemaphoreSlim RequiredComponentLock = new SemaphoreSlim(1);

        #endregion

        #region Construction

        public AppComponentSessionTask(ISession session, ICacheManager cacheManager, IApplicationContext applicationState, IRecorderService recorderService, IPopupManager popupManager)
        {
            this._session = session;
            this._cacheManager = cacheManager;
            this._applicationState = applicationState;
            this._recorderService = recorderService;
            this._popupManager = popupManager;
        }

        #endregion

        #region ISessionTask Methods

        /// <summary>
        /// Async method to handle the update of required TORRALIX components even if there there is currently there is a pending job.
        /// </summary>
        /// <returns></returns>
        public async Task OnStartupAsync()
        {
            if (_applicationState.IsCommandLine)
            {
                return;
            }

            // The check builds its own installer engine. The list is built again at the install
            // step with a new engine, after the lock is held.
            if (HasRequiredComponentsToUpdate())
            {
                // The lock is taken before the popup is shown, so a waiting caller shows no popup
                // until its turn comes.
                await RequiredComponentLock.WaitAsync();
                this._busyPopup = new BusyPopup() { Title = Localization.InstallerViewModel_UpdatingNDIComponents };
                _popupManager.Show(_busyPopup);

                try
                {
                    var installerEngine = this._session.CreateInstallerEngine();

                    // Setting ReleaseSelected on each release's family is how the engine learns
                    // what to install. ToList runs the deferred query once, before the
                    // assignments.
                    GetRequiredComponentsToUpdate(installerEngine).ToList().ForEach(r => r.Family.ReleaseSelected = r);
                    installerEngine.RequireDependencyValidation = false;
                    await installerEngine.RunAsync();
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log(ex);
                    // The exception is not rethrown, so startup continues after an error popup.
                    await _popupManager.ShowError(ex);
                }
                finally
                {
                    // Runs on success and on failure, so the next waiting caller always gets the
                    // lock and the popup always closes.
                    RequiredComponentLock.Release();
                    _busyPopup.Close();
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The query is deferred, so each enumeration asks the recorder service again. Example:
        /// three required families with one installed gives two releases; offline, if the cache
        /// manager reports one of them as non-cached, only the other is returned.
        /// </summary>
        private IEnumerable<IRelease> GetRequiredComponentsToUpdate(IInstallerEngine installerEngine)
        {
            var notInstalledRequiredFamilies = _session
                            .GetManifest()
                            .Families
                            .Where(f => f.HasAttribute(FamilyAttributes.Required))
                            .Select(f => f.LatestRelease)
                            .Where(r => !_recorderService.IsNDIComponentInstalled(r.Id));

            if (notInstalledRequiredFamilies.Any())
            {
                // Offline, only packages already in the cache can be installed, so Except removes
                // the non-cached ones.
                if (_session.Server == ServerConfiguration.Offline)
                {
                    var notCachedFromNotInstalledRequiredFamilies = _cacheManager.FindNonCachedPackages(notInstalledRequiredFamilies.ToList());
                    return notInstalledRequiredFamilies.Except(notCachedFromNotInstalledRequiredFamilies).ToList();
                }
                else
                {
                    // Online, the engine's own release objects are returned, so ReleaseSelected is
                    // set on the objects the engine runs with.
                    return notInstalledRequiredFamilies.Select(r => installerEngine.ActiveContext.Releases[r.Id]).ToList();
                }
            }

            return Enumerable.Empty<IRelease>();
        }

        private bool HasRequiredComponentsToUpdate()
        {
            return this.GetRequiredComponentsToUpdate(this._session.CreateInstallerEngine()).Any();
        }
        #endregion
    }
}
