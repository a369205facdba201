using Cyletec.NDI.Common.Models;
using System;

namespace Cyletec.Mugen
{
    /// <summary>
    /// Extends the shared platform model and INamedEntity with a settable id, name and
    /// recorder-only flag, a read-only order, and cloning.
    /// </summary>
    public interface IPlatform : Cyletec.NDI.Common.Models.IPlatform, INamedEntity
    {
        Guid Id { get; set; }
        string Name { get; set; }
        bool RecorderOnly { get; set; }

        int Order { get; }

        IPlatform Clone();
    }
}
