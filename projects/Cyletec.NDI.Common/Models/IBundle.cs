/*
 * Read-only view of a bundle: localized text, icon, optional expiration date, sort order, and its
 * families and releases.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.NDI.Common.Models
{
    public interface IBundle : INamedEntity
    {
        string Icon { get; }

        DateTime? ExpirationDate { get; }

        IEnumerable<IFamily> GetFamilies();
        IEnumerable<IRelease> GetReleases();

        int Order { get; }
    }
}
