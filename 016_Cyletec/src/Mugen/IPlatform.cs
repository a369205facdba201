/*
 * Extends the common model's IPlatform with an id, a name, a recorder-only flag and a read-only
 * order; Clone returns the Mugen IPlatform.
 */
using System;
using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    public interface IPlatform : NDI.Common.Models.IPlatform
    {
        Guid Id { get; set; }
        string Name { get; set; }

        bool RecorderOnly { get; set; }

        int Order { get; }

        IPlatform Clone();
    }
}
