/*
 * Declares the installer's shared, disposable state, which also acts as an ICacheManager: an
 * engine, the selected or new environment, the export configuration, compatible bundles and
 * observable MRU lists.
 */
using Cyletec.NDI.UI;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cyletec.Mugen
{
    public interface IInstallerState : ICacheManager, IDisposable
    {
        IInstallerEngine InstallerEngine { get; set; }
        IEnvironmentInfo SelectedEnvironmentInstance { get; set; }
        NewEnvironmentDetails NewEnvironmentDetails { get; set; }
        /// <summary>
        /// Both parameters have defaults, so callers can invoke it with no arguments, passing null
        /// bundles and no cancellation.
        /// </summary>
        Task SelectPackagesAsync(IEnumerable<IBundle> bundles = null, CancellationToken cancellationToken = default);
        UserDefinedEnvironmentExportConfiguration ExportEnvironmentConfiguration { get; set; }
        IList<IOption> CompatibleBundles { get; set; }
        NDIObservableCollection<string> InstallRootMRUs { get; }
        NDIObservableCollection<string> CacheLocationMRUs { get; }
    }
}
