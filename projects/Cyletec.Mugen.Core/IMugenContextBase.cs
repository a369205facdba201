/*
 * Declares a context contract exposing typed sets of releases, families, platforms, regions and
 * categories, plus a Join that combines a manifest into a context.
 */
using Cyletec.NDI.Common.Models;
using Cyletec.NDI.Common.Services;
using Cyletec.NDI.Utilities;

using IRegion = Cyletec.NDI.Common.Models.IRegion;

namespace Cyletec.Mugen {
    public interface IMugenContextBase {
        IMugenContext Join(IManifest manifest);
        IMugenSet<IRelease> Releases { get; }

        IMugenSet<IFamily> Families { get; }

        IMugenSet<IPlatform> Platforms { get; }

        /// <summary>
        /// IRegion here resolves through the using alias to the type in Cyletec.NDI.Common.Models.
        /// </summary>
        IMugenSet<IRegion> Regions { get; }

        IMugenSet<ICategory> Categories { get; }
    }
}
