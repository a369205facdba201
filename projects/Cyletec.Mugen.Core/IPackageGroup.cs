using Cyletec.NDI.Common.Models;
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    /// <summary>
    ///   A concept that represents a logical product (a grouping of individual releases,
    ///   bundle,and platform).
    /// </summary>
    /// <remarks>
    ///   Represents a product that is equivalent to a Release Family.
    /// </remarks>
    public interface IPackageGroup
    {
        /// <summary>
        /// The Refs properties hold the ids, and the matching properties without Refs expose the
        /// entities themselves.
        /// </summary>
        Guid Id { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        /// <summary>
        /// Problems gathered about this group, kept as text.
        /// </summary>
        IEnumerable<string> Errors { get; set; }
        int Order { get; set; }
        /// <summary>
        /// Null means the group has no expiration date.
        /// </summary>
        DateTime? ExpirationDate { get; set; }
        string Icon { get; set; }
        Guid PlatformId { get; set; }

        IEnumerable<Guid> FamilyRefs { get; }
        IEnumerable<IFamily> Families { get; }

        IEnumerable<Guid> ReleaseRefs { get; }
        /// <summary>
        /// Releases are a set, so each release appears only once in a group.
        /// </summary>
        ISet<IRelease> Releases { get; }

        IEnumerable<Guid> ToolsetRefs { get; }
        IEnumerable<IOption> Toolsets { get; }
        IPackageGroup Clone();

        /// <summary>
        /// Builds a Guid from an integer for entries that have no real id of their own.
        /// </summary>
        Guid ToPseudoId(int integer);
    }
}
