// Added: Cyletec.NDI.Common.Models.IRegion was not in 009. Members are those of its implementation
// (012/016 Cyletec.Mugen.Region) and its users (009 IRelease, SimpleXmlManifestPublisher).
using System;

namespace Cyletec.NDI.Common.Models
{
    /// <summary>
    /// A sales region a release is made for.
    /// </summary>
    public interface IRegion : INamedEntity
    {
        string Name { get; }

        string Description { get; }

        Guid Id { get; }
    }
}
