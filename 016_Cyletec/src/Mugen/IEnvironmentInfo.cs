/*
 * Describes an environment by id, name, root, use date and product. It adds read-only views of
 * installed package ids, SDK releases, SDK ids and references, and installed releases. Clone takes
 * an optional target instance, and the equality and hash members are redeclared next to an
 * instance hash code.
 */
using System;
using System.Collections.Generic;
using Cyletec.Zarf;

namespace Cyletec.Mugen
{
    public interface IEnvironmentInfo
    {
        Guid Id { get; set; }
        string Name { get; set; }
        string Root { get; set; }
        DateTime UseDate { get; set; }

        string ProductName { get; set; }
        Guid ProductId { get; set; }
        IProduct Product { get; }
        IEnumerable<Guid> InstalledPackageIds { get; }
        IEnumerable<IRelease> Sdks { get; }
        IEnumerable<Guid> SdkIds { get; }
        IEnumerable<SdkRef> SdkRefs { get; }
        IEnumerable<IRelease> InstalledReleases { get; }

        bool IsRecorded { get; }

        IEnvironmentInfo Clone(IEnvironmentInfo target = null);

        bool IsValid { get; }
        int InstanceHashCode { get; }
        int GetHashCode();
        bool Equals(object obj);
    }
}
