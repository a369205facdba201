/*
 * Declares the shared contract for a group of packages. It covers identity, name, description,
 * errors, display order, an optional expiration date and an icon. It also holds references to one
 * platform and to families and releases, where each of the last two is exposed both as ids and as
 * objects. Clone returns a new IPackageGroup.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    public interface IPackageGroup
    {
        // IPackageGroup (Base Class) Attributes
        Guid Id { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        IEnumerable<string> Errors { get; set; }
        int Order { get; set; }
        DateTime? ExpirationDate { get; set; }
        string Icon { get; set; }

        // IPackageGroup (Base Class) References
        Guid PlatformId { get; set; }
        /// <summary>
        /// These reference collections have getters only, so callers cannot replace them through
        /// this interface.
        /// </summary>
        IEnumerable<Guid> FamilyRefs { get; }
        IEnumerable<IFamily> Families { get; }
        IEnumerable<Guid> ReleaseRefs { get; }
        ISet<IRelease> Releases { get; }

        // IPackageGroup (Base Class) Methods
        IPackageGroup Clone();

        Guid ToPseudoId(int integer);
    }
}
