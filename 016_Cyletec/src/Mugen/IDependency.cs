/*
 * Describes a dependency as a settable list of package ids, a package group, a recorder-only flag
 * and a clone method.
 */
using System;
using System.Collections.Generic;

namespace Cyletec.Mugen
{
    public interface IDependency
    {
        IList<Guid> PackageRefs { get; set; }

        IFamily PackageGroup { get; }

        bool RecorderOnly { get; set; }

        IDependency Clone();
    }
}
