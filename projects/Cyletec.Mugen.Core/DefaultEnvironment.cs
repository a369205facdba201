/*
 * Pairs a platform id with an environment id.
 */
using System;

using Cyletec.NDI.Common.Models;

namespace Cyletec.Mugen
{
    public class DefaultEnvironment
    {
        public Guid PlatformId { get; set; }

        public Guid EnvironmentId { get; set; }
    }
}
