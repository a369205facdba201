/*
 * Base contract: an entity exposes a Guid identifier.
 */
using System;

namespace Cyletec.NDI.Common.Models
{
    public interface IEntity
    {
        Guid Guid { get; }
    }
}
