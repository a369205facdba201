/*
 * Deletes directories under zarf permanent storage that do not belong to an installed zarf
 * release. RunAsync uses a lock and returns a task that is still Running instead of starting
 * another. The task lists the storage directories, removes from that list each path built from an
 * installed release id, and deletes whatever is left. It returns true when finished, and false
 * when cancellation is seen during matching or when an exception escapes.
 */
namespace Cyletec.Mugen
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Service to clean up zarf products from storage that are uninstalled.
    /// </summary>
    public class RecorderCleanup : ICleanupServiceTask
    {
        #region Private Fields

        private Task<bool> _task;
        private IRecorderService _recorderService;
        private CancellationToken _cancellationToken = CancellationToken.None;
        private object _syncLock = new object();

        #endregion

        #region Construction

        public RecorderCleanup(IRecorderService recorderService)
        {
            _recorderService = recorderService;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Last result executed.
        /// </summary>
        public bool LastResult => _task == null ? false : _task.Status == TaskStatus.RanToCompletion && _task.Result;

        /// <summary>
        /// The running Task
        /// </summary>
        public Task<bool> GetTask => _task;

        #endregion

        #region ICleanupServiceTask Methods

        /// <summary>
        /// Run the task to remove stored zarf products that are no longer installed.
        /// </summary>
        /// <returns>Task of asynchronous operation.</returns>
        public Task<bool> RunAsync(CancellationToken cancellationToken)
        {
            lock (_syncLock)
            {
                // Only the Running status is reused; any finished task is replaced.
                if (_task != null && _task.Status == TaskStatus.Running)
                {
                    return _task;
                }

                _cancellationToken = cancellationToken;
                _task = Task.Run(() =>
                {
                    try
                    {
                        var installedReleases = _recorderService.GetInstalledReleasesByFormat(NDI.Common.Models.PackagingFormat.Zarf);
                        // Paths are later compared as exact strings, so they must match the
                        // Path.Combine form built below.
                        var zarfPermanentStorageDirectories = FileSystemUtils.GetDirectories(Utils.GetZarfPermanentStorage()).ToList();

                        // A release's directory name is its Guid without hyphens; for example,
                        // 0f8fad5b-d9cb-469f-a165-70867728950e becomes
                        // 0f8fad5bd9cb469fa16570867728950e.
                        foreach (var installsReleaseDirectory in installedReleases
                            .Select(r => Path.Combine(Utils.GetZarfPermanentStorage(), r.Id.ToString().Replace("-",""))))
                        {
                            // Cancellation is checked only while matching. Once deletion starts,
                            // it runs through the whole list.
                            if (_cancellationToken.IsCancellationRequested)
                            {
                                return false;
                            }

                            if (zarfPermanentStorageDirectories.Contains(installsReleaseDirectory))
                            {
                                zarfPermanentStorageDirectories.Remove(installsReleaseDirectory);
                            }
                        }

                        // Whatever remains in the list matched no installed zarf release, so it is
                        // deleted.
                        zarfPermanentStorageDirectories.ForEach(d =>
                        {
                            FileSystemUtils.SafeDirectoryDelete(d);
                        });

                        return true;
                    }
                    catch { }

                    return false;

                }, _cancellationToken);
                return _task;
            }
        }

        #endregion
    }
}
