/*
 * Holds the cache folder and whether files stay in the cache; SetCacheLocation returns a
 * RequestResult.
 */
namespace Cyletec.Mugen
{
    public interface ICacheManager
    {
        string CacheLocation { get; set; }
        bool KeepFilesInCache { get; set; }

        RequestResult SetCacheLocation(string location, bool keepFilesInCache,
            bool bOverrideWriteCheck = false);
    }
}
