/*
 * Declares the shared view of manifest-style data: read-only sets of releases, families,
 * platforms, regions, categories, bundles and products, plus environments keyed by Guid.
 */
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    public interface IMugenContext
    {
        IMugenSet<IRelease> Releases { get; }
        IMugenSet<IFamily> Families { get; }
        IMugenSet<IPlatform> Platforms { get; }
        IMugenSet<Cyletec.NDI.Common.Models.IRegion> Regions { get; }
        IMugenSet<ICategory> Categories { get; }
        IMugenSet<IBundle> Bundles { get; }
        IMugenSet<IProduct> Products { get; }
        void AddEnvironment(IEnvironmentInfo env);
        
        /// <summary>
        /// Environments are added as whole objects but removed by their Guid key, matching the key
        /// type of the Environments set.
        /// </summary>
        bool RemoveEnvironment(System.Guid key);
        IMugenSet<IEnvironmentInfo, System.Guid> Environments { get; }
    }
}
