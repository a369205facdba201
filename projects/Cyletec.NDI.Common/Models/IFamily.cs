/*
 * Named family with EULA text, global and deprecated flags, order, server version, attribute bits,
 * install directory, and its releases and options.
 */
using System.Collections.Generic;

namespace Cyletec.NDI.Common.Models
{
    public interface IFamily : INamedEntity, IEulaEntity
    {
        bool IsGlobal { get; }
        bool IsDeprecated { get; }

        int Order { get; }

        int ServerVersion { get; }

        FamilyAttributes Attributes { get; }

        IEnumerable<IRelease> GetReleases();

        IEnumerable<IOption> GetOptions();

        string InstallDirectory { get; }
    }
}
