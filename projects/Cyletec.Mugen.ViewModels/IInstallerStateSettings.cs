/*
 * Declares a disposable contract for installer settings: cache and credential flags, a cache
 * location with its recently used list, persisted load and save, a dirty flag and engine culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Cyletec.Mugen
{
    public interface IInstallerStateSettings : IDisposable
    {
        bool KeepFilesInCache { get; set; }
        bool RememberCredentials { get; set; }
        string CacheLocation { get; set; }

        void ReadPersistentSettings();

        void SavePersistentSettings();

        bool IsReleaseCollectionDirty { get; set; }

        IList<string> CacheLocationMRUs { get; }

        /// <summary>
        /// Sets the location and keep-files flag in one call and reports a RequestResult; the last
        /// argument may be omitted and then defaults to false.
        /// </summary>
        RequestResult SetCacheLocation(string cacheLocation, bool keepFilesInCache, bool bOverrideWriteCheck = false);

        void SetInstallerEngineCulture(CultureInfo ci);
    }
}
