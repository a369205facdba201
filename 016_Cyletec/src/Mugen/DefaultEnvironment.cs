/*
 * Holds a platform id and an environment id as settable Guids.
 */
using System;

namespace Cyletec.Mugen
{
    public class DefaultEnvironment
    {
        public Guid PlatformId { get; set; }

        public Guid EnvironmentId { get; set; }
    }
}
