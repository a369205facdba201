/*
 * Declares the cache contract: the current cache location, whether files stay cached, and a setter
 * that reports its outcome as a RequestResult.
 */
using System.Threading;
using System.Runtime.ExceptionServices;
using Cyletec.Internal.Toolbox.Infrastructure;
using Cyletec.Internal.Toolbox.Utilities;
using Cyletec.Zarf.v1;
using Unity;
using CancellationTokenSource = System.Threading.CancellationTokenSource;

namespace Cyletec.Mugen
{
	public interface ICacheManager
	{
		string CacheLocation { get; }
		bool KeepFilesInCache { get; }
		/// <summary>
		/// bOverrideWriteCheck is optional and defaults to false.
		/// </summary>
		RequestResult SetCacheLocation(string location, bool keepFilesInCache, bool bOverrideWriteCheck = false);
	}
}
