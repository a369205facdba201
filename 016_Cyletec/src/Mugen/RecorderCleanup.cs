/*
 * Deletes folders in permanent package storage that no installed package still owns. Inside a
 * thread-pool task it lists installed releases of one packaging format and builds each release's
 * folder path from its ID with the hyphens removed. It then takes the top-level folders in
 * storage, drops those that match and deletes the rest. As in the cache pass, a call made while a
 * pass is running gets the same task back.
 */
using Cyletec.NDI.Common;
using Cyletec.NDI.Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public class RecorderCleanup : ICleanupServiceTask
    {
        private Task<bool> _task = null;
        private IRecorderService _recorderService = null;
        private CancellationToken _cancellationToken = CancellationToken.None;
        private object _syncLock = new object();

        public RecorderCleanup(IRecorderService recorderService)
        {
            _recorderService = recorderService;
        }

        public bool LastResult => (_task != null && _task.Status == TaskStatus.RanToCompletion) ? _task.Result : false;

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

                _task = Task.Run(() => 
                {
                    try
                    {
                        var records = _recorderService.GetInstalledReleasesByFormat(PackagingFormat.ZARF);

                        // A kept folder is spared only when its combined path matches the
                        // directory listing exactly as a string.
                        var FoldersToKeep = records.Select(r => Path.Combine(Cyletec.Mugen.Utils.GetZarfPermanentStorage(), r.Id.ToString().Replace("-", ""))).ToList();
                        var SdkFolders = Directory.GetDirectories(Cyletec.Mugen.Utils.GetZarfPermanentStorage(), "*", SearchOption.TopDirectoryOnly).ToList();
                        foreach(var folderToKeep in FoldersToKeep)
                        {
                            // Cancellation is checked only while filtering; once deletion starts,
                            // it runs to the end.
                            if (_cancellationToken.IsCancellationRequested)
                            {
                                return false;
                            }

                            if (SdkFolders.Contains(folderToKeep))
                            {
                                SdkFolders.Remove(folderToKeep);
                            }
                        }

                        SdkFolders.ForEach(d =>
                        {
                            Cyletec.Mugen.Utils.SafeDirectoryDelete(d);
                        });

                        return true;
                    }
                    catch
                    {
                    }
                    // Any exception, such as a storage folder that does not exist, gives false.
                    return false;
                }, _cancellationToken);

                return _task;
            }
        }
    }
}
