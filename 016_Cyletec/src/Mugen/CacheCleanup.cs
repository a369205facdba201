/*
 * Trims the configured cache folder by deleting its oldest files until their total size is within
 * the configured limit. RunAsync starts the work on a thread-pool task and stores it in a field
 * under a lock, so a call made while a pass is running gets that same task back. LastResult and
 * GetTask read the stored task afterwards. Every setting is read inside the task, so a value
 * changed between calls applies on the next pass.
 */
using Cyletec.NDI.Common;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public class CacheCleanup : ICleanupServiceTask
    {
        private Task<bool> _task = null;
        private IMugenSettings _settings = null;
        private CancellationToken _cancellationToken = CancellationToken.None;
        private object _syncLock = new object();

        public CacheCleanup(IMugenSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Reads false until a pass has run to completion, so a pending, faulted or cancelled pass
        /// gives false instead of blocking on Result.
        /// </summary>
        public bool LastResult => (_task != null && _task.Status == TaskStatus.RanToCompletion) ? _task.Result : false;

        /// <summary>
        /// Null until RunAsync has been called once.
        /// </summary>
        public Task<bool> GetTask => _task;

        //-------------------------------------------------------------------

        public Task<bool> RunAsync(CancellationToken cancellationToken)
        {
            lock (_syncLock)
            {
                // Can't start another one until we're done with this one
                if (_task != null && _task.Status == TaskStatus.Running)
                {
                    return _task;
                }

                _cancellationToken = cancellationToken;

                // The token goes to Task.Run, so a token that is already cancelled stops the pass
                // from starting; the loop does not check it again.
                _task = Task.Run(() => 
                {
                    try
                    {
                        if (_settings == null)
                        {
                            Logger.Instance.Log(new MugenException("Unable to run cache clean up task. Settings were not provided."), true);
                            return false;
                        }

                        // With restriction off, or with no size recorded, there is nothing to
                        // enforce, and that counts as success.
                        if (!_settings.GetSettingValue<bool>("RestrictCacheSize", false) ||
                            !_settings.ContainsSetting("CurrentCacheSize"))
                        {
                            return true;
                        }

                        long cacheSizeInGb = 0;
                        if (!long.TryParse(_settings.GetSettingValue("CurrentCacheSize"), out cacheSizeInGb))
                        {
                            Logger.Instance.Log(new MugenException($"Unable to run cache clean up task. Unable to read 'CacheSize' as a double - value: {cacheSizeInGb}"), true);
                            return false;
                        }

                        // A limit of zero means no limit.
                        if (cacheSizeInGb == 0)
                        {
                            return true;
                        }

                        var cacheDir = _settings.GetSettingValue<string>("CacheLocation", string.Empty);
                        if (string.IsNullOrEmpty(cacheDir))
                        {
                            return true;
                        }

                        var dirInfo = new DirectoryInfo(cacheDir);
                        // Files in every subdirectory are included, so nested cache entries count
                        // toward the total.
                        var fileList = dirInfo.GetFiles("*.*", SearchOption.AllDirectories);

                        var cacheSize = fileList.Sum(file => file.Length);

                        if (cacheSize > cacheSizeInGb)
                        {
                            // Sorting newest-first and then reversing gives oldest-first order.
                            // Example: limit 100 and files of 60, 50 and 30, oldest to newest,
                            // total 140; deleting the 60 leaves 80, which is within the limit, so
                            // the loop stops.
                            foreach (var file in fileList.OrderByDescending(pic => pic.CreationTime).Reverse().ToList())
                            {
                                if (file == null)
                                {
                                    continue;
                                }

                                if (file.Exists)
                                {
                                    // The size is reduced before the delete is tried, so a file
                                    // that fails to delete is still counted as freed.
                                    cacheSize -= file.Length;

                                    try
                                    {
                                        file.Delete();
                                    }
                                    catch
                                    {
                                    }
                                }

                                if (cacheSize <= cacheSizeInGb)
                                {
                                    break;
                                }
                            }
                        }

                        return true;
                    }
                    catch
                    {
                    }
                    // Any exception during the pass ends here and gives false.
                    return false;
                }, _cancellationToken);

                return _task;
            }
        }
    }
}
