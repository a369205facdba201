/*
 * Shrinks the cache directory to a configured byte limit by deleting its oldest files first.
 * RunAsync starts the work on a background task under a lock and returns a task that is still
 * Running instead of starting a second one. The settings RestrictCacheSize, CurrentCacheSize and
 * CacheLocation decide whether any work is done. The task returns true when it finishes or has
 * nothing to do, and false when settings are missing or unreadable or when an exception escapes.
 * LastResult and GetTask report on the most recent task.
 */
namespace Cyletec.Mugen
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Cyletec.NDI.Common.Models;

    /// <summary>
    /// Service to clean up of the cache once the limit has been reached.
    /// </summary>
    public class CacheCleanup : ICleanupServiceTask
    {
        #region Private Fields

        /// <summary>
        /// Most recent task. It is null until the first RunAsync call, so LastResult reads false
        /// until then.
        /// </summary>
        private Task<bool> _task;
        private IMugenSettings _settings;
        private CancellationToken _cancellationToken = CancellationToken.None;
        private object _syncLock = new object();

        #endregion

        #region Construction

        public CacheCleanup(IMugenSettings settings)
        {
            _settings = settings;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Last result executed.
        /// </summary>
        public bool LastResult => _task == null ? false : _task.Status == TaskStatus.RanToCompletion && _task.Result;

        /// <summary>
        /// Task for the cleanup service.
        /// </summary>
        public Task<bool> GetTask => _task;

        #endregion

        #region ICleanupServiceTask Methods

        /// <summary>
        /// Run the task to clean up of the cache once the limit has been reached.
        /// </summary>
        /// <returns>Task of asynchronous operation.</returns>
        public Task<bool> RunAsync(CancellationToken cancellationToken)
        {
            lock (_syncLock)
            {
                // Only the Running status is reused. A completed, faulted or canceled task is
                // replaced by a new run.
                if (_task != null && _task.Status == TaskStatus.Running)
                {
                    return _task;
                }

                _cancellationToken = cancellationToken;

                // The token is passed only to Task.Run. The body never checks it, so it can stop
                // the task from starting but not halt deletions in progress.
                _task = Task.Run(() =>
                {
                    try
                    {
                        if (_settings == null)
                        {
                            Logger.Instance.Log(new MugenException($"Unable to run cache clean up task. Settings were not provided."));
                            return false;
                        }

                        // If restriction is off or no size is stored, there is nothing to do and
                        // this counts as success.
                        if (!_settings.GetSettingValue<bool>("RestrictCacheSize", false) || !_settings.ContainsSetting("CurrentCacheSize"))
                        {
                            return true;
                        }

                        var cacheSizeLimitInBytes = 0L;
                        // The limit is a whole number of bytes; for example, "1073741824" means 1
                        // GiB. A value that cannot be parsed returns false.
                        if (!long.TryParse(_settings.GetSettingValue("CurrentCacheSize"), out cacheSizeLimitInBytes))
                        {
                            Logger.Instance.Log(new MugenException($"Unable to run cache clean up task. Unable to read 'CacheSize' as a double - value: {cacheSizeLimitInBytes}"));
                            return false;
                        }

                        // A limit of zero is treated as no limit, not as "delete everything".
                        if (cacheSizeLimitInBytes == 0)
                        {
                            return true;
                        }

                        var cacheLocation = _settings.GetSettingValue<string>("CacheLocation", string.Empty);
                        if (string.IsNullOrEmpty(cacheLocation))
                        {
                            return true;
                        }

                        var cacheDirectory = new DirectoryInfo(cacheLocation);
                        // Files in all subdirectories count toward the total.
                        var files = cacheDirectory.GetFiles("*.*", SearchOption.AllDirectories);
                        var totalSize = files.Sum(file => file.Length);

                        if (totalSize > cacheSizeLimitInBytes)
                        {
                            // Descending order followed by Reverse gives oldest-created first.
                            // Files created Mon, Tue and Wed are deleted in that order.
                            foreach (var file in files.OrderByDescending(p => p.CreationTime).Reverse().ToList())
                            {
                                if (file != null)
                                {
                                    if (file.Exists)
                                    {
                                        // The size is subtracted before the delete is tried, so a
                                        // file that fails to delete still counts as removed in the
                                        // running total.
                                        totalSize -= file.Length;
                                        try
                                        {
                                            file.Delete();
                                        }
                                        catch { }
                                    }

                                    // Stops as soon as the total reaches the limit. Example: limit
                                    // 100, total 150, oldest files 30 and 40 bytes: 150→120→80,
                                    // stopping after the second file.
                                    if (totalSize <= cacheSizeLimitInBytes)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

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
